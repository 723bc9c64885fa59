// Stand-in for the Xceed Extended WPF Toolkit's ChildWindow (the toolkit is not served by the
// package registry): a content control that Show() puts into a small window of its own, with
// Caption above its content. Setting DialogResult closes it, and Closed tells the caller.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class ChildWindow : ContentControl
    {
        public static readonly DependencyProperty CaptionProperty =
            DependencyProperty.Register("Caption", typeof(string), typeof(ChildWindow));

        private Window m_Host;
        private bool? m_DialogResult;

        public string Caption
        {
            get { return (string)GetValue(CaptionProperty); }
            set { SetValue(CaptionProperty, value); }
        }

        public bool? DialogResult
        {
            get { return m_DialogResult; }
            set
            {
                m_DialogResult = value;
                if (m_Host != null) m_Host.Close();
            }
        }

        public event EventHandler Closed;

        public void Show()
        {
            if (m_Host != null) return;
            m_DialogResult = null;

            TextBlock caption = new TextBlock { Text = Caption, FontWeight = FontWeights.Bold, Margin = new Thickness(10, 10, 10, 0) };
            DockPanel.SetDock(caption, Dock.Top);
            DockPanel frame = new DockPanel();
            frame.Children.Add(caption);
            frame.Children.Add(this);

            m_Host = new Window
            {
                Title = Caption,
                Content = frame,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = Application.Current?.MainWindow,
            };
            m_Host.Closed += (sender, e) =>
            {
                frame.Children.Remove(this);
                m_Host = null;
                Closed?.Invoke(this, EventArgs.Empty);
            };
            m_Host.Show();
        }
    }
}
