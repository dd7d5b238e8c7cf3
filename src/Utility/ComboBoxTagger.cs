namespace Utility
{
    using System.Windows.Forms;

    /// <summary>Gives each entry of a ComboBox a tag, and selects entries by their tag.</summary>
    public class ComboBoxTagger
    {
        private class Entry
        {
            public string Text;
            public object Tag;

            public override string ToString()
            {
                return Text;
            }
        }

        private ComboBox m_comboBox;

        public ComboBoxTagger(ComboBox comboBox)
        {
            m_comboBox = comboBox;
        }

        public void Add(string text, object tag)
        {
            Entry entry = new Entry();
            entry.Text = text;
            entry.Tag = tag;
            m_comboBox.Items.Add(entry);
        }

        /// <summary>The tag of the selected entry, or null when none is selected; setting it
        /// selects the entry with that tag, or none for null.</summary>
        public object SelectedItem
        {
            get
            {
                Entry entry = m_comboBox.SelectedItem as Entry;
                return entry == null ? null : entry.Tag;
            }
            set
            {
                int index = -1;
                for (int i = 0; i < m_comboBox.Items.Count; i++)
                {
                    if (object.Equals(((Entry)m_comboBox.Items[i]).Tag, value))
                    {
                        index = i;
                        break;
                    }
                }
                m_comboBox.SelectedIndex = index;
            }
        }
    }
}
