/*
 * Modal dialog for the Custom mode: reads the SSD test size, SSD runs, RAM test size and the
 * real-write option that MainWindow copies onto the profile. Confirmed stays false on cancel.
 */
using System.Windows;

namespace PelreNix
{
    public partial class CustomBenchDialog : Window
    {
        public bool Confirmed { get; private set; }
        public int SsdSizeMiB { get; private set; } = 1024;
        public int SsdRuns { get; private set; } = 3;
        public int RamSizeMiB { get; private set; } = 512;
        public bool IncludeRealWrite { get; private set; }

        public CustomBenchDialog()
        {
            InitializeComponent();
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // A value that does not parse keeps the default shown in the box.
            if (int.TryParse(TxtSsdSize.Text, out var ssdSize)) SsdSizeMiB = ssdSize;
            if (int.TryParse(TxtSsdRuns.Text, out var ssdRuns)) SsdRuns = ssdRuns;
            if (int.TryParse(TxtRamSize.Text, out var ramSize)) RamSizeMiB = ramSize;
            IncludeRealWrite = ChkRealWrite.IsChecked == true;
            Confirmed = true;
            DialogResult = true;
        }
    }
}
