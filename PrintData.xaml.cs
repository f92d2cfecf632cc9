using System.Data.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using DORDARIO.DzIMAGE.DzImageViewer.Models;
using DORDARIO.DzIMAGE.DzImageViewer.PictureMarking;
using System.Windows.Media.Animation;

namespace DORDARIO.DzIMAGE.DzImageViewer
{
	/// <summary>
	/// PrintData.xaml の相互作用ロジック
	/// </summary>
	public partial class PrintData : UserControl
	{
	}
}
