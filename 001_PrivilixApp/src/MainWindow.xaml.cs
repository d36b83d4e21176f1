using Microsoft.UI.Xaml;

namespace Privilix.App;

/// <summary>The app window: Mica backdrop, the shell page as content and its title bar as drag region.</summary>
public sealed partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
        Title = "VM GEM";
        ExtendsContentIntoTitleBar = true;
        SetTitleBar(Shell.TitleBarDragRegionElement);
    }
}
