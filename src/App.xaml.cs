using System.Windows;

namespace WinSightCs;

public partial class App : Application
{
}
