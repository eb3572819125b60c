/*
 * Pairs a number with a display name; ToString returns only the name, for list display.
 */
using System.Windows;
using System.Windows.Controls;
namespace PianoTouch
{
	/// <summary>
	/// 音色,包括编号，名字
	/// </summary>
	class MelodyColor
	{
		int no;
		string name;
		public MelodyColor(int no,string name)
		{
			this.name = name;
			this.no = no;
		}
		public override string ToString()
        {
        	return name;
		}
	}
}
