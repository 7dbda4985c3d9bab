/*
 * A WPF integer box with + and - buttons docked right that change Value by one, and a text box
 * that fills the rest. Value's setter writes the text, which raises TextChanged and stores the
 * parsed number again. Typed text that is not an integer leaves the last good value in place.
 */
using System.Windows;
using System.Windows.Controls;

namespace AOUtils.Libraries
{
    /// <summary>
    /// A number box whose buttons step Value by one. Typing a number sets it too.
    /// </summary>
    public class NumericUpDown : DockPanel
    {
        int value;
        TextBox valueTextBox = new TextBox();

        public NumericUpDown()
        {
            Button upButton = new Button();
            upButton.Content = "+";
            upButton.Width = 20;
            upButton.Click += new RoutedEventHandler(UpButton_Click);
            Button downButton = new Button();
            downButton.Content = "-";
            downButton.Width = 20;
            downButton.Click += new RoutedEventHandler(DownButton_Click);
            DockPanel.SetDock(upButton, Dock.Right);
            DockPanel.SetDock(downButton, Dock.Right);
            Children.Add(upButton);
            Children.Add(downButton);
            Children.Add(valueTextBox);
            valueTextBox.TextChanged += new TextChangedEventHandler(ValueTextBox_TextChanged);
            // Starts at 1 and fills the text box through the setter.
            Value = 1;
        }

        public int Value
        {
            get { return value; }
            set
            {
                this.value = value;
                valueTextBox.Text = value.ToString();
            }
        }

        void UpButton_Click(object sender, RoutedEventArgs e)
        {
            Value = value + 1;
        }

        void DownButton_Click(object sender, RoutedEventArgs e)
        {
            Value = value - 1;
        }

        void ValueTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            int typed;
            if (int.TryParse(valueTextBox.Text, out typed))
                value = typed;
        }
    }
}
