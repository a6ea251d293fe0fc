// Namespaces that files of this program import but that hold no type.
namespace Fenleno.VaultTranslate.Base { }
namespace Fenleno.VaultTranslate.Base.Helper { }
