/*
 * Index and label of a chosen list entry; callers read label.
 */
namespace ALDAVEL.LIVE_Data
{
    public class SelectedItem
    {
        public int index;
        public string label;
    }
}
