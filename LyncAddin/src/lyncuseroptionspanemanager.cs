/*
 * Picks the options pane that the base manager then enables. When the configuration's
 * default-theme flag is set it uses the alternate pane, otherwise the standard Lync pane. The pane
 * is assigned before base.Enable runs.
 */
using Microsoft.Lync.Model.Extensibility;
using Framework;

namespace LyncAddin
{
    public class LyncUserOptionsPaneManager : UserOptionsPaneManager
    {
        public LyncUserOptionsPaneManager(IBootstrapper myBootstrapper)
        {
            this.myBootstrapper = myBootstrapper;
        }

        public override bool Enable()
        {
            if (myBootstrapper.ConfigurationDataManager.IsGaldeviaDefaultThemeEnabled)
            {
                optionSettingPane = new LyncAltUserOptionsPane(myBootstrapper);
            }
            else
            {
                optionSettingPane = new LyncUserOptionsPane(myBootstrapper);
            }
            return base.Enable();
        }
    }
}
