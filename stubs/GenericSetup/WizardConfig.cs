// Stand-in for the GenericSetup framework's wizard configuration and bundle resources. The product
// and licence codes are plain placeholders (the product's name after the underscore), not the
// real codes.
namespace GenericSetup
{
    /// <summary>
    /// The configuration of the running wizard.
    /// </summary>
    public static class WizardConfig
    {
        /// <summary>
        /// The product code of the wizard's bundle; null until set.
        /// </summary>
        public static string BundleId { get; set; }
    }

    public static class ProductCode
    {
        public const string ProductCode_POSCOMP = "POSCOMP";
        public const string ProductCode_ROOD = "ROOD";
        public const string ProductCode_MarinaCamping = "MarinaCamping";
    }

    public static class LicenseCodeConst
    {
        public const string LicenseCode_POSCOMP = "POSCOMP";
        public const string LicenseCode_ROOD = "ROOD";
        public const string LicenseCode_MarinaCamping = "MarinaCamping";
    }
}

namespace GenericSetup.BundleResource.FoodDrinkDiscount
{
    public static class FoodDrinkResource
    {
        /// <summary>
        /// The bundle's default runtime install command line.
        /// </summary>
        public const string LCASetup = "0000000101100000";
    }
}

namespace GenericSetup.BundleResource.OutsideCatering
{
    public static class OutsideCateringResource
    {
        /// <summary>
        /// The bundle's default runtime install command line.
        /// </summary>
        public const string LCASetup = "0000000101100000";
    }
}
