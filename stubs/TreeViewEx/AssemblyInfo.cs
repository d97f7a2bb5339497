// Stand-in for the TreeViewEx assembly attributes: the controls' look comes from Themes/Generic.xaml.
using System.Windows;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
