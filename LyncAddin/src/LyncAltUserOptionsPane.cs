using System.Windows.Media;
using Framework;

namespace LyncAddin
{
    /// <summary>
    /// The options pane in the Galdevia default theme: the same pane on a plain background, with
    /// the images of that theme's image store (LyncAltImageStore).
    /// </summary>
    public class LyncAltUserOptionsPane : LyncUserOptionsPane
    {
        public LyncAltUserOptionsPane(IBootstrapper bootstrapper)
            : base(bootstrapper)
        {
            Background = Brushes.White;
        }
    }
}
