/*
 * Shell that stores itself in the static Instance when constructed and exposes _Content so pages
 * can retitle it.
 */
namespace ClickChampion;

public partial class AppShell : Shell
{
    public AppShell()
    {
        InitializeComponent();

        Instance = this;
    }
    public static AppShell Instance { get; private set; }

    public ShellContent Content
    {
        get
        {
            return _Content;
        }
    }
}
