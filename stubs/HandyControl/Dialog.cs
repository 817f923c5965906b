// Stand-in for HandyControl's Dialog: shows a view over the element that a window registered under a token
// (attached property Dialog.Token), or over the active window when the token is empty or unknown.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace HandyControl.Controls
{
    public class Dialog : ContentControl
    {
        public static readonly DependencyProperty TokenProperty = DependencyProperty.RegisterAttached(
            "Token", typeof(string), typeof(Dialog), new PropertyMetadata(null, OnTokenChanged));

        private static readonly Dictionary<string, FrameworkElement> Containers = new Dictionary<string, FrameworkElement>();

        private DialogAdorner _adorner;

        public static void SetToken(DependencyObject element, string value) => element.SetValue(TokenProperty, value);

        public static string GetToken(DependencyObject element) => (string)element.GetValue(TokenProperty);

        private static void OnTokenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is FrameworkElement element))
            {
                return;
            }
            if (e.OldValue is string oldToken && Containers.TryGetValue(oldToken, out var old) && old == element)
            {
                Containers.Remove(oldToken);
            }
            if (e.NewValue is string newToken)
            {
                Containers[newToken] = element;
                // 容器卸载后注销 token
                element.Unloaded += (s, a) =>
                {
                    if (Containers.TryGetValue(newToken, out var current) && current == element)
                    {
                        Containers.Remove(newToken);
                    }
                };
                element.Loaded += (s, a) => Containers[newToken] = element;
            }
        }

        public static Dialog Show<T>(string token) where T : new() => Show(new T(), token);

        /// <summary>
        /// A dialog already open under the same token stays open in this stub, and the new one is
        /// added over it; HandyControl's Show closes the dialog open under that token first.
        /// </summary>
        public static Dialog Show(object content, string token)
        {
            var dialog = new Dialog { Content = content };
            FrameworkElement container = null;
            if (!string.IsNullOrEmpty(token))
            {
                Containers.TryGetValue(token, out container);
            }
            if (container == null)
            {
                container = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive)
                            ?? Application.Current?.MainWindow;
            }
            var host = container is Window window && window.Content is Visual root ? root : container;
            var layer = host == null ? null : AdornerLayer.GetAdornerLayer(host);
            if (layer != null)
            {
                dialog._adorner = new DialogAdorner((UIElement)host, dialog);
                layer.Add(dialog._adorner);
            }
            return dialog;
        }

        public void Close()
        {
            if (this._adorner != null)
            {
                AdornerLayer.GetAdornerLayer(this._adorner.AdornedElement)?.Remove(this._adorner);
                this._adorner = null;
            }
        }

        // 覆盖在容器上的遮罩层，居中显示对话框内容
        private sealed class DialogAdorner : Adorner
        {
            private readonly Grid _panel;

            public DialogAdorner(UIElement adornedElement, Dialog dialog) : base(adornedElement)
            {
                this._panel = new Grid { Background = new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0)) };
                dialog.HorizontalAlignment = HorizontalAlignment.Center;
                dialog.VerticalAlignment = VerticalAlignment.Center;
                this._panel.Children.Add(dialog);
                this.AddVisualChild(this._panel);
            }

            protected override int VisualChildrenCount => 1;

            protected override Visual GetVisualChild(int index) => this._panel;

            protected override Size MeasureOverride(Size constraint)
            {
                this._panel.Measure(this.AdornedElement.RenderSize);
                return this.AdornedElement.RenderSize;
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                this._panel.Arrange(new Rect(this.AdornedElement.RenderSize));
                return finalSize;
            }
        }
    }
}
