namespace SolveRex.UserControls.IpAddressInputControl
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Input of an IPv4 address: four octet boxes separated by dots.
    /// </summary>
    public class IpAddressInputControl : UserControl
    {
        private readonly TextBox[] octets = new TextBox[4];

        /// <summary>
        /// Initializes a new instance of the <see cref="IpAddressInputControl"/> class.
        /// </summary>
        public IpAddressInputControl()
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            for (int i = 0; i < this.octets.Length; i++)
            {
                if (i > 0)
                {
                    panel.Children.Add(new TextBlock { Text = ".", VerticalAlignment = VerticalAlignment.Bottom });
                }
                this.octets[i] = new TextBox { MaxLength = 3, Width = 36, HorizontalContentAlignment = HorizontalAlignment.Right };
                panel.Children.Add(this.octets[i]);
            }
            this.Content = panel;
        }

        /// <summary>
        /// Puts the keyboard focus in the first octet.
        /// </summary>
        public void SetFocus()
        {
            this.octets[0].Focus();
        }
    }
}
