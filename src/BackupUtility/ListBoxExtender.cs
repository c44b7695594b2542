using System.Windows.Forms;

namespace BackupUtility
{
	/// <summary>
	/// The horizontal scroll bar of a ListBox and the width it scrolls over.
	/// </summary>
	public class ListBoxExtender
	{
		private ListBox listBox;

		public ListBoxExtender(ListBox listBox)
		{
			this.listBox = listBox;
		}

		public bool HorizontalScrollbar
		{
			get { return listBox.HorizontalScrollbar; }
			set { listBox.HorizontalScrollbar = value; }
		}

		public void SetScrollWidth(int width)
		{
			listBox.HorizontalExtent = width;
		}
	}
}
