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
            if (!int.TryParse(TxtSsdSize.Text, out var ssdSize) || ssdSize <= 0
                || !int.TryParse(TxtSsdRuns.Text, out var ssdRuns) || ssdRuns <= 0
                || !int.TryParse(TxtRamSize.Text, out var ramSize) || ramSize <= 0)
            {
                MessageBox.Show(this, "正の整数を入力してください。", Title);
                return;
            }

            SsdSizeMiB = ssdSize;
            SsdRuns = ssdRuns;
            RamSizeMiB = ramSize;
            IncludeRealWrite = ChkRealWrite.IsChecked == true;
            Confirmed = true;
            DialogResult = true;
        }
    }
}
