/*
 * Supplies one provider instance through IProviderFactory. The constructor stores the bootstrapper
 * and the process manager. Initialize takes the managers from the bootstrapper and builds a single
 * OneXSparkXMLProvider from them, and CreateProvider hands back that same instance on every call.
 * GetProviderType reports "cm323" when that is the active type and "cm323sc" for any other active
 * type.
 */
using Framework;

namespace OneXSparkXMLProvider
{
    public class OneXProviderFactory : IProviderFactory
    {
        private const string LOGTAG = "OneXProviderFactory: ";
        private ILanguageManager myLanguageManager;
        private PreferredDeviceManager myPreferredDeviceManager;
        private IConfigurationDataManager myConfigurationDataManager;
        private IConversationManager myConversationManager;
        private IUserOptionsPaneManager myUserOptionsPaneManager;
        private OneXSparkXMLProvider myOneXSparkXMLProvider;
        private OneXProcessManager myOneXProcessManager;
        private IPopupManager myPopupManager;
        private IBootstrapper myBootstrapper;

        public OneXProviderFactory(IBootstrapper myBootstrapper, OneXProcessManager myOneXProcessManager)
        {
            this.myBootstrapper = myBootstrapper;
            this.myOneXProcessManager = myOneXProcessManager;
        }

        /// <summary>
        /// Must run before CreateProvider and GetProviderType. Until it does, the provider is null
        /// and GetProviderType throws NullReferenceException on the unset configuration manager.
        /// </summary>
        public void Initialize()
        {
            Logger.UpdateLogFile(LOGTAG + "Initializing OneXProviderFactory");
            myLanguageManager = myBootstrapper.LanguageManager;
            myPreferredDeviceManager = myBootstrapper.PreferredDeviceManager;
            myConfigurationDataManager = myBootstrapper.ConfigurationDataManager;
            myConversationManager = myBootstrapper.ConversationManager;
            myUserOptionsPaneManager = myBootstrapper.UserOptionsPaneManager;
            myPopupManager = myBootstrapper.PopupManager;
            myOneXSparkXMLProvider = new OneXSparkXMLProvider(myLanguageManager, myPreferredDeviceManager,
                myConfigurationDataManager, myConversationManager, myUserOptionsPaneManager,
                myOneXProcessManager, myPopupManager, myBootstrapper);
        }

        /// <summary>
        /// Creates nothing, so every caller shares the one provider built in Initialize.
        /// </summary>
        public IProvider CreateProvider()
        {
            return myOneXSparkXMLProvider;
        }

        /// <summary>
        /// Any other active type falls through to "cm323sc". Example: an active "telecommuter" type
        /// returns "cm323sc".
        /// </summary>
        public ProviderType GetProviderType()
        {
            if (myConfigurationDataManager.ActiveProviderType == ProviderType.GetProviderType("cm323"))
                return ProviderType.GetProviderType("cm323");
            else
                return ProviderType.GetProviderType("cm323sc");
        }

    }
}
