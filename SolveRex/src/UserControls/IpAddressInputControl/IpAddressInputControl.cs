namespace SolveRex.UserControls.IpAddressInputControl
{
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Input of an IPv4 address: four octet boxes separated by dots.
    /// </summary>
    public class IpAddressInputControl : UserControl
    {
        /// <summary>
        /// The address as dotted text, e.g. "192.168.0.1"; bound two-way by default.
        /// </summary>
        public static readonly DependencyProperty IpAddressProperty = DependencyProperty.Register(
            nameof(IpAddress),
            typeof(string),
            typeof(IpAddressInputControl),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, IpAddressChanged));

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
                // An octet is taken into the address when it loses the focus.
                this.octets[i].LostFocus += (sender, e) => this.IpAddress = string.Join(".", this.octets.Select(octet => octet.Text));
                panel.Children.Add(this.octets[i]);
            }
            this.Content = panel;
        }

        /// <summary>
        /// Gets or sets the address as dotted text.
        /// </summary>
        public string IpAddress
        {
            get { return (string)GetValue(IpAddressProperty); }
            set { SetValue(IpAddressProperty, value); }
        }

        /// <summary>
        /// Puts the keyboard focus in the first octet.
        /// </summary>
        public void SetFocus()
        {
            this.octets[0].Focus();
        }

        private static void IpAddressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (IpAddressInputControl)d;
            var parts = ((string)e.NewValue ?? string.Empty).Split('.');
            for (int i = 0; i < control.octets.Length; i++)
            {
                control.octets[i].Text = i < parts.Length ? parts[i] : string.Empty;
            }
        }
    }
}
