/*
 * A modal message box built on Torritix_Window. A static Show overload creates an instance, fills
 * in its heading, text, buttons, image and default choice, fixes its size, and shows it modally.
 * The owner is either passed in or taken from the top of a window stack chosen by id. The first
 * button click records a MessageBoxResult and sets DialogResult, which ends ShowDialog. Show then
 * returns that recorded value. Button captions come from the static text overrides, then
 * application resources, then built-in words.
 */
using System.Windows;
using System.Windows.Media;

namespace Torritix.Clarity.Controls
{
	public partial class Torritix_MessageBox : Torritix_Window
	{
        /// <summary>
        /// None marks "no answer yet". It is also what Show returns when the window closes without
        /// a button click.
        /// </summary>
        private MessageBoxResult _result = MessageBoxResult.None;

        #region "DependencyProperties"

            /// <summary>
            /// The button switch runs only through this CLR setter. Setting the property with
            /// SetValue or a binding stores the value but leaves IsDefault alone.
            /// </summary>
            public MessageBoxResult DefaultResult
            {
                get { return (MessageBoxResult)GetValue(DefaultResultProperty); }
                set 
                {
                    SetValue(DefaultResultProperty, value);
                        
                    // Only the chosen button is left with IsDefault, so Enter activates it. Any
                    // value not listed, such as None, leaves the flags that MessageBoxButton set.
                    // Example: with YesNo, No is the default; setting Yes here clears No and makes
                    // Yes the default, while No keeps IsCancel.
                    switch(value)
                    {
                        case MessageBoxResult.Cancel:
                            OkButton.IsDefault = false;
                            NoButton.IsDefault = false;
                            YesButton.IsDefault = false;
                            CancelButton.IsDefault = true;
                            break;
                        case MessageBoxResult.No:
                            OkButton.IsDefault = false;
                            YesButton.IsDefault = false;
                            CancelButton.IsDefault = false;
                            NoButton.IsDefault = true;
                            break;
                        case MessageBoxResult.OK:
                            NoButton.IsDefault = false;
                            YesButton.IsDefault = false;
                            CancelButton.IsDefault = false;
                            OkButton.IsDefault = true;
                            break;
                        case MessageBoxResult.Yes:
                            OkButton.IsDefault = false;
                            NoButton.IsDefault = false;
                            CancelButton.IsDefault = false;
                            YesButton.IsDefault = true;
                            break;
                    }
                }
            }

            public string Heading
            {
                get { return (string)GetValue(HeadingProperty); }
                set { SetValue(HeadingProperty, value); }
            }

            public string Message
            {
                get { return (string)GetValue(MessageProperty); }
                set { SetValue(MessageProperty, value); }
            }

            public MessageBoxButton MessageBoxButton
            {
                get { return (MessageBoxButton)GetValue(MessageBoxButtonProperty); }
                set 
                { 
                    SetValue(MessageBoxButtonProperty, value);
                    // This switch only turns buttons on and sets flags; it never hides a button or
                    // clears a flag. It must therefore run before DefaultResult, or two buttons
                    // could end up as default. With OK, the one button is both default and cancel,
                    // so Enter and Escape both give OK.
                    switch(value)
                    {
                        case MessageBoxButton.OK:
                            OkButton.Visibility = Visibility.Visible;
                            OkButton.IsDefault = true;
                            OkButton.IsCancel = true;
                            break;
                        case MessageBoxButton.OKCancel:
                            OkButton.Visibility = Visibility.Visible;
                            CancelButton.Visibility = Visibility.Visible;
                            CancelButton.IsDefault = true;
                            CancelButton.IsCancel = true;
                            break;
                        case MessageBoxButton.YesNo:
                            YesButton.Visibility = Visibility.Visible;
                            NoButton.Visibility = Visibility.Visible;
                            NoButton.IsDefault = true;
                            NoButton.IsCancel = true;
                            break;
                        case MessageBoxButton.YesNoCancel:
                            YesButton.Visibility = Visibility.Visible;
                            NoButton.Visibility = Visibility.Visible;
                            CancelButton.Visibility = Visibility.Visible;
                            CancelButton.IsDefault = true;
                            CancelButton.IsCancel = true;
                            break;
                        // Any other enum value shows no case's buttons and only turns on the
                        // header's close control.
                        default:
                            header.HasClose = true;
                            break;
                    }
                }
            }

            public MessageBoxImage MessageBoxImage
            {
                get { return (MessageBoxImage)GetValue(MessageBoxImageProperty); }
                set { SetValue(MessageBoxImageProperty, value); }
            }

            public string OkButtonText
            {
                get { return (string)GetValue(OkButtonTextProperty); }
                set { SetValue(OkButtonTextProperty, value); }
            }

            public string CancelButtonText
            {
                get { return (string)GetValue(CancelButtonTextProperty); }
                set { SetValue(CancelButtonTextProperty, value); }
            }

            public string YesButtonText
            {
                get { return (string)GetValue(YesButtonTextProperty); }
                set { SetValue(YesButtonTextProperty, value); }
            }

            public string NoButtonText
            {
                get { return (string)GetValue(NoButtonTextProperty); }
                set { SetValue(NoButtonTextProperty, value); }
            }

            /// <summary>
            /// No change callback is registered for DefaultResult or MessageBoxButton. The button
            /// adjustments live only in their CLR setters.
            /// </summary>
            public static readonly DependencyProperty DefaultResultProperty = DependencyProperty.Register(
                "DefaultResult", typeof(MessageBoxResult), typeof(Torritix_MessageBox), new FrameworkPropertyMetadata(MessageBoxResult.None));

            public static readonly DependencyProperty HeadingProperty = DependencyProperty.Register(
                "Heading", typeof(string), typeof(Torritix_MessageBox), 
                new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.AffectsRender)); 

            public static readonly DependencyProperty MessageProperty = DependencyProperty.Register(
                "Message", typeof(string), typeof(Torritix_MessageBox), 
                new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.AffectsRender));

            public static readonly DependencyProperty MessageBoxButtonProperty = DependencyProperty.Register(
                "MessageBoxButton", typeof(MessageBoxButton), typeof(Torritix_MessageBox), new FrameworkPropertyMetadata(MessageBoxButton.OK));

            public static readonly DependencyProperty MessageBoxImageProperty = DependencyProperty.Register(
                "MessageBoxImage", typeof(MessageBoxImage), typeof(Torritix_MessageBox), 
                new FrameworkPropertyMetadata(MessageBoxImage.None, FrameworkPropertyMetadataOptions.AffectsRender));

            public static readonly DependencyProperty OkButtonTextProperty = DependencyProperty.Register(
                "OkButtonText", typeof(string), typeof(Torritix_MessageBox), 
                new FrameworkPropertyMetadata("OK", FrameworkPropertyMetadataOptions.AffectsRender));

            public static readonly DependencyProperty CancelButtonTextProperty = DependencyProperty.Register(
                "CancelButtonText", typeof(string), typeof(Torritix_MessageBox), 
                new FrameworkPropertyMetadata("Cancel", FrameworkPropertyMetadataOptions.AffectsRender));

            public static readonly DependencyProperty YesButtonTextProperty = DependencyProperty.Register(
                "YesButtonText", typeof(string), typeof(Torritix_MessageBox), 
                new FrameworkPropertyMetadata("Yes", FrameworkPropertyMetadataOptions.AffectsRender));

            public static readonly DependencyProperty NoButtonTextProperty = DependencyProperty.Register(
                "NoButtonText", typeof(string), typeof(Torritix_MessageBox), 
                new FrameworkPropertyMetadata("No", FrameworkPropertyMetadataOptions.AffectsRender));

        #endregion

        /// <summary>
        /// This is a public mutable static. Both short Show overloads read it on every call, so
        /// changing it resizes every later box.
        /// </summary>
        public static Size DefaultSize = new Size(400, 200);
        /// <summary>
        /// These statics apply to every box created after they are set. Empty or null text values
        /// fall back to resources in SetupButtons.
        /// </summary>
        public static string DefaultTitle { get; set; }
        public static ImageSource DefaultIcon { get; set; }
        public static string OkText { get; set; }
        public static string CancelText { get; set; }
        public static string YesText { get; set; }
        public static string NoText { get; set; }

        static Torritix_MessageBox()
        {
            // DefaultTitle starts empty, so by default Show sets the title to the heading alone.
            DefaultTitle = string.Empty;
        }

        public Torritix_MessageBox() : base()
        {
            InitializeComponent();

            // If DefaultIcon is null, the window's own icon is left in place.
            Title = DefaultTitle;
            if(DefaultIcon != null)
            {
                Icon = DefaultIcon;
            }

            // This overwrites the caption defaults registered on the dependency properties, so
            // those defaults never show.
            SetupButtons();
        }

        /// <summary>
        /// Each button is handled the same way. A non-empty static override wins. Otherwise an
        /// application resource is used if it is a non-empty string. Otherwise a fixed word is
        /// used. Each click handler is attached once per instance.
        /// </summary>
        private void SetupButtons()
        {
            string resourceText = string.Empty;

            //OK
            if(string.IsNullOrEmpty(OkText))
            {
                // A resource that is missing or is not a string gives null, which falls through to
                // the fixed word.
                resourceText = Application.Current.TryFindResource("localOK") as string;
                if(!string.IsNullOrEmpty(resourceText))
                {
                    OkButtonText = resourceText;
                }
                else
                {
                    OkButtonText = "OK";
                }
            }
            else
            {
                OkButtonText = OkText;
            }
            OkButton.Click += Ok_Click;

            //CANCEL
            if(string.IsNullOrEmpty(CancelText))
            {
                resourceText = Application.Current.TryFindResource("localCancel") as string;
                if(!string.IsNullOrEmpty(resourceText))
                {
                    CancelButtonText = resourceText;
                }
                else
                {
                    // This fallback is uppercase, unlike the registered default "Cancel", which
                    // the override and resource paths never use.
                    CancelButtonText = "CANCEL";
                }
            }
            else
            {
                CancelButtonText = CancelText;
            }
            CancelButton.Click += Cancel_Click;

            //YES
            if(string.IsNullOrEmpty(YesText))
            {
                resourceText = Application.Current.TryFindResource("localYes") as string;
                if(!string.IsNullOrEmpty(resourceText))
                {
                    YesButtonText = resourceText;
                }
                else
                {
                    YesButtonText = "YES";
                }
            }
            else
            {
                YesButtonText = YesText;
            }
            YesButton.Click += Yes_Click;

            //NO
            if(string.IsNullOrEmpty(NoText))
            {
                resourceText = Application.Current.TryFindResource("localNo") as string;
                if(!string.IsNullOrEmpty(resourceText))
                {
                    NoButtonText = resourceText;
                }
                else
                {
                    NoButtonText = "NO";
                }
            }
            else
            {
                NoButtonText = NoText;
            }
            NoButton.Click += No_Click;
        }

        /// <summary>
        /// The setter is private, so only the click handlers can record an answer.
        /// </summary>
        public MessageBoxResult MessageBoxResult
        {
            get 
            {
                return _result;
            }
            private set
            {
                //Only set it once when we're created
                if(MessageBoxResult.None == _result)
                {
                    // Only the first answer is kept; later clicks are ignored.
                    _result = value;

                    // Cancel and No give DialogResult false; OK and Yes give true. Assigning
                    // DialogResult on a window opened with ShowDialog closes it, which ends the
                    // blocking call in Show.
                    if(MessageBoxResult.Cancel == _result ||
                        MessageBoxResult.No == _result)
                    {
                        DialogResult = false;
                    }
                    else
                    {
                        DialogResult = true;
                    }
                }
            }
        }

        /// <summary>
        /// An empty stack id makes ShowDialog use the default window stack's top window as owner,
        /// if a default stack exists.
        /// </summary>
        public static MessageBoxResult Show(string heading, string text, MessageBoxButton button, MessageBoxImage icon,
            MessageBoxResult defaultResult = MessageBoxResult.None, bool topmost = false)
        {
            return Show(string.Empty, heading, text, button, icon, defaultResult, topmost, DefaultSize);
        }

        public static MessageBoxResult Show(Torritix_Window owner, string heading, string text, MessageBoxButton button, MessageBoxImage icon,
            MessageBoxResult defaultResult = MessageBoxResult.None, bool topmost = false)
        {
            return Show(owner, heading, text, button, icon, defaultResult, topmost, DefaultSize);
        }

        /// <summary>
        /// This overload and the owner overload below do the same setup and differ only in the
        /// ShowDialog call.
        /// </summary>
        public static MessageBoxResult Show(string windowStackId, string heading, string text, MessageBoxButton button, MessageBoxImage icon,
            MessageBoxResult defaultResult, bool topmost, Size size)
        {
            Torritix_MessageBox messageBox = new Torritix_MessageBox();

            // The constructor has already set Title to DefaultTitle. Example: DefaultTitle "App"
            // with heading "Save" gives "App - Save", while an empty DefaultTitle gives just
            // "Save".
            if(!string.IsNullOrEmpty(messageBox.Title))
            {
                messageBox.Title = messageBox.Title + " - " + heading;
            }
            else
            {
                messageBox.Title = heading;
            }
            
            messageBox.Message = text;
            messageBox.Heading = heading;
            // MessageBoxButton is set before DefaultResult so that an explicit default can replace
            // the button set's default, as traced in the DefaultResult setter.
            messageBox.MessageBoxButton = button;
            messageBox.MessageBoxImage = icon;
            messageBox.DefaultResult = defaultResult;
            // Min, max and actual size are all set to the same values, so the user cannot resize
            // the box.
            messageBox.MinWidth = size.Width;
            messageBox.MaxWidth = size.Width;
            messageBox.Width = size.Width;
            messageBox.MinHeight = size.Height;
            messageBox.MaxHeight = size.Height;
            messageBox.Height = size.Height;
            messageBox.Topmost = topmost;
            // This blocks until the box closes, so the result is read only after a click or a
            // close.
            messageBox.ShowDialog(windowStackId);
            
            // If the window was closed by the header's close control or by other means, this is
            // still None.
            return messageBox.MessageBoxResult;
        }

        public static MessageBoxResult Show(Torritix_Window owner, string heading, string text, MessageBoxButton button, MessageBoxImage icon,
            MessageBoxResult defaultResult, bool topmost, Size size)
        {
            // This builds the box exactly as the string overload does, but the owner is given
            // directly instead of being looked up by stack id.
            Torritix_MessageBox messageBox = new Torritix_MessageBox();

            if (!string.IsNullOrEmpty(messageBox.Title))
            {
                messageBox.Title = messageBox.Title + " - " + heading;
            }
            else
            {
                messageBox.Title = heading;
            }

            messageBox.Message = text;
            messageBox.Heading = heading;
            messageBox.MessageBoxButton = button;
            messageBox.MessageBoxImage = icon;
            messageBox.DefaultResult = defaultResult;
            messageBox.MinWidth = size.Width;
            messageBox.MaxWidth = size.Width;
            messageBox.Width = size.Width;
            messageBox.MinHeight = size.Height;
            messageBox.MaxHeight = size.Height;
            messageBox.Height = size.Height;
            messageBox.Topmost = topmost;
            // With a null owner, the base ShowDialog shows the box without an owner and shades
            // nothing.
            messageBox.ShowDialog(owner);

            return messageBox.MessageBoxResult;
        }

        /// <summary>
        /// The four handlers differ only in the result they record. Escape and Enter reach them
        /// through IsCancel and IsDefault.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult = MessageBoxResult.Cancel;
            // Marking the event handled stops the Click event from bubbling on to handlers in the
            // parent elements.
            e.Handled = true;
        }

        private void No_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult = MessageBoxResult.No;
            e.Handled = true;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult = MessageBoxResult.OK;
            e.Handled = true;
        }

        private void Yes_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult = MessageBoxResult.Yes;
            e.Handled = true;
        }
	}
}
