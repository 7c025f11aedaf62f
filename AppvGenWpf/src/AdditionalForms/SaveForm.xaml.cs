/*
 * Asks whether to save and counts down from five seconds once the window loads, updating the label
 * every second. When the count reaches zero the form saves in silence mode and otherwise answers
 * No, so an unanswered prompt resolves itself. Callers read DialogResult with NoSaved, IsCanceled
 * and AutoSaveMode to tell a save, a refusal, a cancel and an automatic choice apart.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Tordadex.Sft.Debug;
using Tordadex.Sft.WpfHelpers;

namespace AppvGenWpf.AdditionalForms
{
    /// <summary>
    /// Interaction logic for SaveForm.xaml
    /// </summary>
    public partial class SaveForm : Window
    {
        public bool AutoSaveMode { get; set; }
        public bool IsCanceled { get; set; }
        public bool NoSaved { get; set; }

        /// <summary>
        /// Created only by the parameterless constructor, which the two-argument one chains to;
        /// with the three-argument constructor it stays null, so every use checks it first.
        /// </summary>
        private DispatcherTimer timer;
        private int timeToShow;
        public SaveForm()
        {
            InitializeComponent();
            timeToShow = 5;

            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(1000);
            timer.IsEnabled = false;
            timer.Tick += timer_Tick;
        }

        public SaveForm(string message, string caption):this()
        {
            InitializeComponent();

            Message.Text = message;
            Title = caption;
            AutoSaveMode = false;
        }


        public SaveForm(string message,string caption,bool p)
        {
            InitializeComponent();

            Message.Text = message;
            Title = caption;
            AutoSaveMode = false;
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if(timer != null)
                timer.Stop();
            DialogResult = true;
            Close();
        }


        /// <summary>
        /// Closes without setting DialogResult, so IsCanceled is what separates a cancel from No.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            IsCanceled = true;
            if(timer != null)
            {
                timer.Stop();
            }
            Close();
        }

        /// <summary>
        /// With timeToShow starting at 5, ticks show 5 down to 1 sec and the sixth tick, about six
        /// seconds after loading, reaches zero; the timer is stopped there, after which the label
        /// shows 0 sec and the count ends at -1.
        /// </summary>
        void timer_Tick(object sender, EventArgs e)
        {
            if (timeToShow==0)
            {
                NoSaved = true;

                // Both branches set NoSaved, so an automatic save is told apart by AutoSaveMode
                // and a true DialogResult.
                if (BindingHelper.Instance.IsSilenceMode)
                {
                    AutoSaveMode = true;
                    Save_Click(null, null);
                }
                else
                {
                    AutoSaveMode = false;
                    timer.Stop();                   
                    No_Click(null,null);
                }
                
            }
            timeText.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                delegate() { timeText.Text = timeToShow.ToString() + " sec"; }));
            timeToShow--;
        }

        private void No_Click(object sender, RoutedEventArgs e)
        {
            NoSaved = true;
            if (timer != null)
            {
                timer.Stop();
            }
            DialogResult = false;
            Close();
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (timer != null)
            {
                timer.IsEnabled = true;
                timer.Start();
            } 
        }
    }
}
