// Stand-in for Prism.Ioc.IContainerRegistry: the registry passed to
// PrismApplication.RegisterTypes (the program registers nothing).
namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
    }
}
