// Namespaces that files of this program import but that hold no type in this first commit.
namespace Fenleno.VaultTranslate.Base { }
namespace Fenleno.VaultTranslate.Base.Helper { }
