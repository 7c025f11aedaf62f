/*
 * Holds one shared, lazily created instance that carries the currently selected pool item and the
 * current pool for binding. Neither property raises change notifications, so bound views see new
 * values only when they read them again.
 */
using Tordadex.Sft.ActionsPool.XML;

namespace AppvGenWpf.ActionsPoolWpf
{
    public class ActionsPoolBindingHelper
    {
        #region Поля

        private static ActionsPoolBindingHelper instance;
        private ActionsPool pool;

        #region Свойства

        public static ActionsPoolBindingHelper Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ActionsPoolBindingHelper();
                }
                return instance;
            }
            // Replacing the instance is allowed; assigning null makes the next get build a fresh,
            // empty one.
            set 
            {
                instance = value;
            }
        }

        public ActionsPoolItem SelectedItem { get; set; }

        public ActionsPool Pool
        {
            get
            {
                return pool;
            }
            set
            {
                if (pool == value)
                    return;

                pool = value;
            }
        }

        #endregion

        #endregion
    }
}
