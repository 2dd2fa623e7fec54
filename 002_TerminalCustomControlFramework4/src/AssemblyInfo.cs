using System.Windows;

// The controls carry no theme-specific dictionaries; their styles are in Themes/Generic.xaml
// of this assembly.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
