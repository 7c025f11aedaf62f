/*
 * Runs the fader storyboard while the window is visible and stops it when the window is hidden.
 * When a main window is given, losing focus checks whether that window or any window it owns is
 * active. If one is, this window takes focus back; if none is, it stops being topmost. Getting
 * focus makes it topmost again, and closing returns focus to the owner.
 */
using System.ComponentModel;
using System.Windows;

namespace Tordadex.MsiEditor.Wpf.Views
{
	/// <summary>
	/// Interaction logic for EllipseAnimation.xaml
	/// </summary>
	public partial class EllipseAnimation : Window
	{
        private Window mainWindow;

	    public EllipseAnimation()
		{
			this.InitializeComponent();
            this.IsVisibleChanged += EllipseAnimationIsVisibleChanged;
        }

	    /// <summary>
	    /// Main is set only here, and the parameterless constructor leaves it null, which turns off
	    /// the focus handling.
	    /// </summary>
	    public EllipseAnimation(Window main) : this()
	    {
	        this.mainWindow = main;
	    }

	    public Window Main
	    {
	        get { return this.mainWindow; }
	    }

	    protected override void OnClosing(CancelEventArgs e)
	    {
            base.OnClosing(e);
            if (Owner != null)
            {
                Owner.Focus();
            }
	    }

	    private void EllipseAnimationIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
	    {
            // FindResource throws if the storyboard key cannot be found.
            var storyboard = (System.Windows.Media.Animation.Storyboard)FindResource("FaderStoryboard");
            if (Visibility == Visibility.Visible)
            {
                storyboard.Begin();
            }
            else
            {
                storyboard.Stop();
            }
	    }

	    private void EllipseAnimationWindow_LostFocus(object sender, RoutedEventArgs e)
	    {
	        if (this.Main == null)
	        {
	            return;
	        }

	        var isFocused = false;
	        foreach (Window ownedWindow in this.Main.OwnedWindows)
	        {
	            if (ownedWindow.IsActive)
	            {
	                isFocused = true;
	            }
	        }

	        if (!isFocused)
	        {
	            isFocused = this.Main.IsActive;
	        }

	        // For example, when the user switches to another application nothing here is active,
	        // so the window stops covering other windows.
	        if (!isFocused)
	        {
	            Topmost = false;
	        }
	        else
	        {
	            this.Focus();
	        }
	    }

	    private void EllipseAnimationWindow_GotFocus(object sender, RoutedEventArgs e)
	    {
	        Topmost = true;
	    }
	}
}
