using System.Windows.Forms;

namespace ZalraNo.Utils
{    
    /// <summary>
    /// A class of static methods that provide reuseful functions associated with Windows.Forms controls.
    /// </summary>
    public static class ControlUtil
    {
         /// <summary>
         /// Returns true when the vertical scroll position plus offset reaches the last line. For
         /// example, with 100 lines, scrollPos 95 and offset 4, 99 &gt;= 99 gives true. Offset
         /// allows a caller to count lines still visible below the scroll position.
         /// </summary>
         public static bool ScrolledToBottom(TextBox textBox, int offset) 
        {
            // Marshalled so this can be called from a background thread. textBox.Lines is read
            // on the UI thread too.
            int scrollPos = ZalraNo.Utils.InvokeHelper.GetScrollPosition(textBox, 1);
            int lineCount = (int)textBox.Invoke(new System.Func<int>(delegate { return textBox.Lines.Length; }));
            int val = scrollPos + offset;
            
            //textBox.Lines is zero-based, but
            //scrollble lines are 1-based, so subtract 1.
            if (val >= lineCount - 1)
            {
                return true;
            }
            else
            {
                return false;
            }            
        }      
    }
}
