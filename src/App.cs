using System.Media;
using System.Windows.Forms;
using System.Windows;
using System.Windows.Controls;

namespace PianoTouch
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : System.Windows.Application
	{
	}
}
