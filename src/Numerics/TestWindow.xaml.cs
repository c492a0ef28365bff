/*
 * Window code-behind whose constructor only builds the controls declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Numerics
{
	/// <summary>
	/// TestWindow.xaml の相互作用ロジック
	/// </summary>
	internal sealed partial class TestWindow : Window
	{
		public TestWindow()
		{
			InitializeComponent();
		}
    }
}
