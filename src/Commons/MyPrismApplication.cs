/*
 * Abstract Prism application base on the DryIoc container; its shell factory returns null and its
 * type registration adds nothing.
 */
using Prism.DryIoc;
using Prism.Ioc;
using System.Windows;

namespace ZenlaRia.Commons;

/// <summary>
/// DryIoc对象容器
/// </summary>
public abstract class MyPrismApplication : PrismApplication
{
    protected override Window CreateShell()
    {
        return null;
    }

    protected override void RegisterTypes(IContainerRegistry containerRegistry)
    {
    }
}
