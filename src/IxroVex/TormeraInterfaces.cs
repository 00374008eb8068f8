using ManagedInterfaces;

namespace IxroVex
{
	/// <summary>
	/// What the kernel hands every component: settings, login, licence manager, features
	/// validator and the post-processing queue.
	/// </summary>
	public class TormeraInterfaces : ITormeraInterfaces
	{
		private readonly ITormeraConfig config;
		private readonly ITormeraLogin login;
		private readonly ILicenseManager licenseManager;
		private readonly IFeaturesValidator featuresValidator;
		private readonly PostProcessing.IPostProcessing postProcessing;

		public TormeraInterfaces(ITormeraConfig config, ITormeraLogin login, ILicenseManager licenseManager,
			IFeaturesValidator featuresValidator, PostProcessing.IPostProcessing postProcessing)
		{
			this.config = config;
			this.login = login;
			this.licenseManager = licenseManager;
			this.featuresValidator = featuresValidator;
			this.postProcessing = postProcessing;
		}

		public ITormeraConfig getTormeraConfig() { return config; }
		public ITormeraLogin getTormeraLogin() { return login; }
		public ILicenseManager getLicenseManager() { return licenseManager; }
		public IFeaturesValidator getFeaturesValidator() { return featuresValidator; }
		public PostProcessing.IPostProcessing getPostProcessing() { return postProcessing; }
	}
}
