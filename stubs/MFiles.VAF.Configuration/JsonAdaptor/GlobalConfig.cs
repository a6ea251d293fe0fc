// Stand-in for MFiles.VAF.Configuration.JsonAdaptor.GlobalConfig. The parts only name it in a using
// alias (Fenleno.ExtensionKit.VAF VaultApplication.ModuleValidation.cs); no member is used, so it carries none.
namespace MFiles.VAF.Configuration.JsonAdaptor
{
	public partial class GlobalConfig
	{
	}
}
