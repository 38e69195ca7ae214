/*
 * Builds IPORestProvider instances for the framework. The constructor keeps the bootstrapper,
 * Initialize copies five of its services into fields, and CreateProvider passes those fields to
 * each new provider. Initialize must run before CreateProvider, or the providers get null
 * services.
 */
using Framework;


namespace IPORestProvider
{
	public class IPORestProviderFactory : IProviderFactory
	{
		readonly IBootstrapper myBootstrapper;

		ILanguageManager myLanguageManager;

		IConfigurationDataManager myConfigurationDataManager;

		PreferredDeviceManager myPreferredDeviceManager;

		IConversationManager myConversationManager;

		IPopupManager myPopupManager;


		public IPORestProviderFactory (IBootstrapper myBootstrapper)
		{
			this.myBootstrapper = myBootstrapper;
		}

		public void Initialize ()
		{ myLanguageManager = this.myBootstrapper.LanguageManager;
			myConfigurationDataManager = this.myBootstrapper.ConfigurationDataManager;

			myPreferredDeviceManager = myBootstrapper.PreferredDeviceManager;

			myConversationManager = myBootstrapper.ConversationManager;

			myPopupManager = myBootstrapper.PopupManager;
		}

		public IProvider CreateProvider ()
		{
			// Each call builds a new provider with its own adapter session, sharing the services.
			return new IPORestProvider (myLanguageManager,
				myConfigurationDataManager,
				myConversationManager,
				myPreferredDeviceManager,
				myPopupManager);
		}

		public ProviderType GetProviderType ()
		{
			// The provider's type is looked up from the IPOREST constant.
			return ProviderType.GetProviderType (Constants.PROVIDER_TYPE_IPOREST); } } }
