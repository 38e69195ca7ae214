/*
 * Builds REST providers from services held by a bootstrapper. Initialize copies five managers from
 * the bootstrapper into fields, and CreateProvider hands them to each new RestProvider, so
 * Initialize must run first or every provider gets null managers.
 */
using Framework;


namespace RestProvider
{
	public class RestProviderFactory : IProviderFactory
	{
		readonly IBootstrapper myBootstrapper;

		ILanguageManager myLanguageManager;

		IConfigurationDataManager myConfigurationDataManager;

		PreferredDeviceManager myPreferredDeviceManager;

		IConversationManager myConversationManager;

		IPopupManager myPopupManager;


		public RestProviderFactory (IBootstrapper myBootstrapper)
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
			// Each call builds a separate provider, but all share the same manager instances.
			return new RestProvider (myLanguageManager,
				myConfigurationDataManager,
				myConversationManager,
				myPreferredDeviceManager,
				myPopupManager);
		}

		public ProviderType GetProviderType ()
		{
			// The type is looked up by the "rest" key.
			return ProviderType.GetProviderType ("rest"); } } }
