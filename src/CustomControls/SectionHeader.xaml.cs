/*
 * A header control with a bindable Text, and two read-only properties computed from IsEnabled:
 * Opacity2, which is 1.0 when enabled and 0.5 when disabled, and IsProFeature, which is collapsed
 * when enabled and visible when disabled. These two have no setters, so
 * sectionHeader_IsEnabledChanged raises their change notifications to make bindings read them
 * again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.ComponentModel;

namespace ProductivityTimer.CustomControls
{
    /// <summary>
    /// Interaction logic for SectionHeader.xaml
    /// </summary>
    public partial class SectionHeader : UserControl, INotifyPropertyChanged
    {
        public SectionHeader()
        {
            InitializeComponent();
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(String info)
        {
            // With no subscribers the event is null and nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        private string _text = "Section Header";
        public string Text {
            get { return _text; }
            // The notification is raised on every set, even when the value does not change.
            set { _text = value; NotifyPropertyChanged("Text"); }
        }

        public double Opacity2 {
            get {
                if (this.IsEnabled)
                    return 1.0;
                else
                    return 0.5;
            }
        }

        private void sectionHeader_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            NotifyPropertyChanged("Opacity2");
            NotifyPropertyChanged("IsProFeature");
        }

        public Visibility IsProFeature {
            get {
                if (this.IsEnabled)
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            }
        }
    }
}
