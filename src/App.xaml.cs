/*
 * Starts the app with the shell set as its main page.
 */
namespace ClickChampion;

public partial class App : Application
{
	public App()
	{
		InitializeComponent();

		MainPage = new AppShell();
	}
}
