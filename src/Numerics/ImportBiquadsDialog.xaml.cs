/*
 * A WPF dialog that shows a biquad coefficient file (or a filter's stored import in view-only
 * mode) and, on Import, writes its sections into an IIRFilter. Data flows from the file text
 * through BiquadFileParser into Biquads. rebuildEffectiveBiquads copies them into
 * EffectiveBiquads, negating a1 and a2 when InvertA1A2 is on, and recomputeUnstableCounts then
 * checks each section's poles. CanImport gates the import on the sample-rate and stability
 * warnings, and ImportButton_Click stores a snapshot of EffectiveBiquads. Derived properties have
 * no setters, so every setter and bulk loader must raise their names by hand;
 * rebuildEffectiveBiquads must always run before recomputeUnstableCounts.
 */
namespace Numerics
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Numerics;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;

    using Fenvitro.Briverel.Models;

    internal sealed partial class ImportBiquadsDialog : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Target of the import and the source of the project sample rate and default name; when
        /// null, the Import button closes the dialog with a false result.
        /// </summary>
        private readonly IIRFilter filter;

        private string importedName;
        private int selectedSampleRate;
        /// <summary>
        /// The acknowledgement fields are also written directly, bypassing their setters, by the
        /// constructor and LoadFromFilter, which then raise the notifications themselves.
        /// </summary>
        private bool acceptMismatchAcknowledged;
        private bool acceptNoSampleRateAcknowledged;
        /// <summary>
        /// Backing flag for the sign flip, read directly by rebuildEffectiveBiquads; LoadFromFilter
        /// resets it without the setter so that it can rebuild once explicitly.
        /// </summary>
        private bool invertA1A2;
        private bool acceptUnstableAcknowledged;

        /// <summary>
        /// Becomes true only through LoadFromFilter; it switches ImportedName into writing straight
        /// back to the filter.
        /// </summary>
        private bool isViewOnly;
        private string filePath;
        private string rawText;
        private ObservableCollection<IIRFilter.ImportedBiquad> biquads;
        private int detectedSampleRate;
        private int projectSampleRate;
        private ObservableCollection<int> standardSampleRates;
        /// <summary>
        /// Sign-adjusted copies of Biquads; these, not Biquads, are what gets imported.
        /// </summary>
        private ObservableCollection<IIRFilter.ImportedBiquad> effectiveBiquads;
        /// <summary>
        /// The three counts give the unstable sections as parsed, as they would be with a1 and a2
        /// negated, and as currently shown in EffectiveBiquads.
        /// </summary>
        private int unstableCountOriginal;
        private int unstableCountFlipped;
        private int unstableCountEffective;

        /// <summary>
        /// Accepts a null filter and a null or missing file; in those cases the dialog opens empty
        /// and CanImport stays false because there are no biquads.
        /// </summary>
        public ImportBiquadsDialog(IIRFilter iirFilter, string fileName)
        {
            InitializeComponent();

            filter = iirFilter;

            // The XAML binds to this window's own properties.
            this.DataContext = this;

            // These private setters raise no notifications; raiseAllPropertiesChanged at the end
            // of the constructor announces them all.
            IsViewOnly = false;
            FilePath = fileName ?? "";
            RawText = "";
            Biquads = new ObservableCollection<IIRFilter.ImportedBiquad>();
            EffectiveBiquads = new ObservableCollection<IIRFilter.ImportedBiquad>();
            DetectedSampleRate = 0;
            // A project rate of 0 makes HasMismatch and HasMatch both false.
            ProjectSampleRate = filter != null ? filter.projectSampleRate : 0;
            // Choices offered when the file carries no sample rate; the chosen value feeds
            // SelectedSampleRate.
            StandardSampleRates = new ObservableCollection<int>(new int[] { 8000, 11025, 16000, 22050, 32000, 44100, 48000, 88200, 96000, 176400, 192000 });
            SelectedSampleRate = 0;
            ImportedName =
                filter != null &&
                !string.IsNullOrWhiteSpace(filter.importedName)
                    ? filter.importedName
                    : "Imported biquads";

            if (!string.IsNullOrEmpty(FilePath))
            {
                try
                {
                    if (File.Exists(FilePath))
                    {
                        // The raw text is kept verbatim so it can be stored with the imported
                        // collection.
                        RawText = File.ReadAllText(FilePath);

                        BiquadFileParser parser = new BiquadFileParser();
                        int detectedRate;

                        // The parser returns the sections and reports the file's rate through the
                        // out value; a value of 0 or less is treated as "no rate read".
                        var parsedBiquads = parser.ParseFile(FilePath, out detectedRate);

                        DetectedSampleRate = detectedRate;

                        OnPropertyChanged("EffectiveFileSampleRate");
                        OnPropertyChanged("DetectedSampleRateText");
                        OnPropertyChanged("HasMatch");

                        // Reset acknowledgements for the newly loaded file.
                        acceptMismatchAcknowledged = false;
                        acceptNoSampleRateAcknowledged = false;
                        acceptUnstableAcknowledged = false;

                        OnPropertyChanged("DetectedSampleRate");
                        OnPropertyChanged("HasMismatch");
                        OnPropertyChanged("NoSampleRateDetected");
                        OnPropertyChanged("AcceptMismatchAcknowledged");
                        OnPropertyChanged("AcceptNoSampleRateAcknowledged");
                        OnPropertyChanged("AcceptUnstableAcknowledged");
                        OnPropertyChanged("CanImport");

                        // A null result simply leaves Biquads empty.
                        if (parsedBiquads != null)
                        {
                            foreach (IIRFilter.ImportedBiquad biquad in parsedBiquads)
                            {
                                Biquads.Add(biquad);
                            }
                        }

                        // Multiline, case-insensitive match for lines such as "biquad1," or
                        // "Biquad 2,"; when any are present the a1/a2 sign flip starts switched
                        // on.
                        bool hasBiquadLines = System.Text.RegularExpressions.Regex.IsMatch(RawText ?? "", @"(?mi)^\s*biquad\s*\d+\s*,");
                        InvertA1A2 = hasBiquadLines;

                        // Needed even after setting InvertA1A2: its setter rebuilds only when the
                        // value changes, so a false-to-false assignment would leave
                        // EffectiveBiquads empty.
                        rebuildEffectiveBiquads();
                        recomputeUnstableCounts();

                        OnPropertyChanged("HasUnstableEffective");
                        OnPropertyChanged("AllStableEffective");
                        OnPropertyChanged("SignFlipHelpVisible");
                        OnPropertyChanged("RestoredByFlip");
                        OnPropertyChanged("CanImport");
                    }
                }
                catch (Exception ex)
                {
                    // A read or parse failure leaves Biquads without the new sections, so
                    // CanImport stays false.
                    MessageBox.Show("Error while reading file:\n" + ex.Message, "BRIVEREL", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

            raiseAllPropertiesChanged();
        }

        public bool IsViewOnly
        {
            get
            {
                return isViewOnly;
            }
            private set
            {
                isViewOnly = value;
            }
        }

        public string CloseButtonText
        {
            get
            {
                return IsViewOnly ? "Close" : "Cancel";
            }
        }

        /// <summary>
        /// In view-only mode an edited name is applied to the filter at once, with a blank name
        /// stored as "Imported biquads".
        /// </summary>
        public string ImportedName
        {
            get
            {
                return importedName;
            }
            set
            {
                if (importedName != value)
                {
                    importedName = value;

                    OnPropertyChanged("ImportedName");

                    if (IsViewOnly && filter != null)
                    {
                        filter.importedName =
                            string.IsNullOrWhiteSpace(value) ? "Imported biquads" : value;
                    }
                }
            }
        }

        public string FilePath
        {
            get
            {
                return filePath;
            }
            private set
            {
                filePath = value;
            }
        }

        public string RawText
        {
            get
            {
                return rawText;
            }
            private set
            {
                rawText = value;
            }
        }

        public ObservableCollection<IIRFilter.ImportedBiquad> Biquads
        {
            get
            {
                return biquads;
            }
            private set
            {
                biquads = value;
            }
        }

        public int DetectedSampleRate
        {
            get
            {
                return detectedSampleRate;
            }
            private set
            {
                detectedSampleRate = value;
            }
        }

        public int ProjectSampleRate
        {
            get
            {
                return projectSampleRate;
            }
            private set
            {
                projectSampleRate = value;
            }
        }

        /// <summary>
        /// Uses the effective rate, so a user-selected rate counts; for example, a file at 44100
        /// against a project at 48000 gives true, while an unknown rate or a project rate of 0
        /// gives false.
        /// </summary>
        public bool HasMismatch
        {
            get
            {
                int fileSampleRate = EffectiveFileSampleRate;
                return
                    fileSampleRate > 0 &&
                    ProjectSampleRate > 0 &&
                    fileSampleRate != ProjectSampleRate;
            }
        }

        public bool NoSampleRateDetected
        {
            get
            {
                // Looks only at the rate read from the file; a rate picked by the user does not
                // clear this flag.
                return DetectedSampleRate <= 0;
            }
        }

        public bool HasMatch
        {
            get
            {
                int fileSampleRate = EffectiveFileSampleRate;
                return
                    fileSampleRate > 0 &&
                    ProjectSampleRate > 0 &&
                    fileSampleRate == ProjectSampleRate;
            }
        }

        public string DetectedSampleRateText
        {
            get
            {
                return DetectedSampleRate > 0 ? (DetectedSampleRate + " Hz") : "not read";
            }
        }

        public int EffectiveFileSampleRate
        {
            get
            {
                // The detected rate wins; the selection is used only when none was read, e.g.
                // detected 0 and selected 48000 give 48000.
                return DetectedSampleRate > 0 ? DetectedSampleRate : SelectedSampleRate;
            }
        }

        public ObservableCollection<int> StandardSampleRates
        {
            get
            {
                return standardSampleRates;
            }
            private set
            {
                standardSampleRates = value;
            }
        }

        public int SelectedSampleRate
        {
            get
            {
                return selectedSampleRate;
            }
            // Changing the rate can change HasMismatch and HasMatch, and with them CanImport, so
            // those names are raised too.
            set
            {
                if (selectedSampleRate != value)
                {
                    selectedSampleRate = value;

                    OnPropertyChanged("SelectedSampleRate");
                    OnPropertyChanged("EffectiveFileSampleRate");
                    OnPropertyChanged("ImportedName");
                    OnPropertyChanged("HasMismatch");
                    OnPropertyChanged("HasMatch");
                    OnPropertyChanged("CanImport");
                }
            }
        }

        public bool AcceptMismatchAcknowledged
        {
            get
            {
                return acceptMismatchAcknowledged;
            }
            set
            {
                if (acceptMismatchAcknowledged != value)
                {
                    acceptMismatchAcknowledged = value;

                    OnPropertyChanged("AcceptMismatchAcknowledged");
                    OnPropertyChanged("CanImport");
                }
            }
        }

        public bool AcceptNoSampleRateAcknowledged
        {
            get
            {
                return acceptNoSampleRateAcknowledged;
            }
            set
            {
                if (acceptNoSampleRateAcknowledged != value)
                {
                    acceptNoSampleRateAcknowledged = value;

                    OnPropertyChanged("AcceptNoSampleRateAcknowledged");
                    OnPropertyChanged("CanImport");
                }
            }
        }

        public ObservableCollection<IIRFilter.ImportedBiquad> EffectiveBiquads
        {
            get
            {
                return effectiveBiquads;
            }
            private set
            {
                effectiveBiquads = value;
            }
        }

        public bool InvertA1A2
        {
            get
            {
                return invertA1A2;
            }
            // Order matters here: the copies are rebuilt first, because the effective unstable
            // count reads EffectiveBiquads.
            set
            {
                if (invertA1A2 != value)
                {
                    invertA1A2 = value;

                    OnPropertyChanged("InvertA1A2");

                    rebuildEffectiveBiquads();
                    recomputeUnstableCounts();

                    OnPropertyChanged("HasUnstableEffective");
                    OnPropertyChanged("AllStableEffective");
                    OnPropertyChanged("SignFlipHelpVisible");
                    OnPropertyChanged("RestoredByFlip");
                    OnPropertyChanged("CanImport");
                }
            }
        }

        public bool AcceptUnstableAcknowledged
        {
            get
            {
                return acceptUnstableAcknowledged;
            }
            set
            {
                if (acceptUnstableAcknowledged != value)
                {
                    acceptUnstableAcknowledged = value;

                    OnPropertyChanged("AcceptUnstableAcknowledged");
                    OnPropertyChanged("CanImport");
                }
            }
        }

        public int UnstableCountOriginal
        {
            get
            {
                return unstableCountOriginal;
            }
            private set
            {
                unstableCountOriginal = value;
            }
        }

        public int UnstableCountFlipped
        {
            get
            {
                return unstableCountFlipped;
            }
            private set
            {
                unstableCountFlipped = value;
            }
        }

        public int UnstableCountEffective
        {
            get
            {
                return unstableCountEffective;
            }
            private set
            {
                unstableCountEffective = value;
            }
        }

        public bool HasUnstableEffective
        {
            get
            {
                return UnstableCountEffective > 0;
            }
        }

        public bool AllStableEffective
        {
            get
            {
                // Requires at least one section, so an empty list is never reported as all stable.
                return Biquads != null && Biquads.Count > 0 && UnstableCountEffective == 0;
            }
        }

        public bool SignFlipHelpVisible
        {
            get
            {
                return UnstableCountOriginal > 0 || InvertA1A2;
            }
        }

        public bool RestoredByFlip
        {
            get
            {
                // Example: every section was unstable as parsed, and with the flip on none is, so
                // the flip fixed the file's sign convention.
                return InvertA1A2 && UnstableCountOriginal > 0 && UnstableCountEffective == 0 && Biquads != null && Biquads.Count > 0;
            }
        }

        /// <summary>
        /// Poles are the roots of z² + a1·z + a2, i.e. the denominator 1 + a1·z⁻¹ + a2·z⁻². The
        /// complex square root covers negative discriminants. The threshold just below 1 counts
        /// poles on the unit circle as unstable, and NaN magnitudes fail the comparison and count
        /// as unstable. Example: a1 = −1.8, a2 = 0.81 gives a double pole at 0.9, which is stable;
        /// negated, a1 = 1.8, a2 = −0.81 gives poles near 0.373 and −2.173, which is unstable.
        /// </summary>
        private static bool isStable(double a1, double a2)
        {
            double discriminant = (a1 * a1) - (4d * a2);
            System.Numerics.Complex root = System.Numerics.Complex.Sqrt(new System.Numerics.Complex(discriminant, 0d));
            System.Numerics.Complex pole1 = (-a1 + root) / 2d;
            System.Numerics.Complex pole2 = (-a1 - root) / 2d;
            return pole1.Magnitude < 0.999999999999 && pole2.Magnitude < 0.999999999999;
        }

        private static int countUnstable(System.Collections.Generic.IEnumerable<IIRFilter.ImportedBiquad> source)
        {
            // A null sequence counts as no unstable sections.
            if (source == null)
                return 0;

            int count = 0;

            foreach (IIRFilter.ImportedBiquad biquad in source)
            {
                if (!isStable(biquad.a1, biquad.a2))
                    count++;
            }

            return count;
        }

        /// <summary>
        /// Creates new section objects, so Biquads keeps the coefficients as parsed. The collection
        /// is cleared in place rather than replaced, so bindings keep the same instance. Only a1
        /// and a2 are negated; description and the b coefficients are copied unchanged.
        /// </summary>
        private void rebuildEffectiveBiquads()
        {
            if (EffectiveBiquads == null)
                EffectiveBiquads = new System.Collections.ObjectModel.ObservableCollection<IIRFilter.ImportedBiquad>();
            else
                EffectiveBiquads.Clear();

            if (Biquads != null)
            {
                foreach (IIRFilter.ImportedBiquad biquad in Biquads)
                {
                    IIRFilter.ImportedBiquad effective = new IIRFilter.ImportedBiquad()
                    {
                        description = biquad.description,
                        b0 = biquad.b0,
                        b1 = biquad.b1,
                        b2 = biquad.b2,
                        a1 = invertA1A2 ? -biquad.a1 : biquad.a1,
                        a2 = invertA1A2 ? -biquad.a2 : biquad.a2
                    };

                    EffectiveBiquads.Add(effective);
                }
            }

            OnPropertyChanged("EffectiveBiquads");
        }

        private void recomputeUnstableCounts()
        {
            UnstableCountOriginal = countUnstable(Biquads);

            // The flipped count is computed whatever the toggle's state, so the view can show
            // whether flipping would help before the user turns it on.
            int flippedCount = 0;
            if (Biquads != null)
            {
                foreach (IIRFilter.ImportedBiquad biquad in Biquads)
                {
                    if (!isStable(-biquad.a1, -biquad.a2))
                        flippedCount++;
                }
            }
            UnstableCountFlipped = flippedCount;

            // Reads EffectiveBiquads, so it is only correct after rebuildEffectiveBiquads has run.
            UnstableCountEffective = countUnstable(EffectiveBiquads);

            OnPropertyChanged("UnstableCountOriginal");
            OnPropertyChanged("UnstableCountFlipped");
            OnPropertyChanged("UnstableCountEffective");
        }

        /// <summary>
        /// The checks run in order: sections present, a rate known or selected, mismatch
        /// acknowledged, instability acknowledged. For example, no rate in the file and none
        /// selected gives false; selecting 44100 for a 48000 project still needs the mismatch
        /// acknowledgement.
        /// </summary>
        public bool CanImport
        {
            get
            {
                bool hasBiquads = Biquads != null && Biquads.Count > 0;

                if (!hasBiquads)
                    return false;

                if (NoSampleRateDetected && SelectedSampleRate <= 0)
                    return false;

                if (HasMismatch && !AcceptMismatchAcknowledged)
                    return false;

                if (HasUnstableEffective && !AcceptUnstableAcknowledged)
                    return false;

                return true;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local first so that it cannot become null between the
            // check and the call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Used after bulk changes that set fields or private setters without notifying, so the
        /// view re-reads every bound value.
        /// </summary>
        private void raiseAllPropertiesChanged()
        {
            this.OnPropertyChanged("FilePath");
            this.OnPropertyChanged("RawText");
            this.OnPropertyChanged("Biquads");
            this.OnPropertyChanged("DetectedSampleRate");
            this.OnPropertyChanged("DetectedSampleRateText");
            this.OnPropertyChanged("ProjectSampleRate");
            this.OnPropertyChanged("HasMismatch");
            this.OnPropertyChanged("HasMatch");
            this.OnPropertyChanged("NoSampleRateDetected");
            this.OnPropertyChanged("AcceptMismatchAcknowledged");
            this.OnPropertyChanged("AcceptNoSampleRateAcknowledged");
            this.OnPropertyChanged("CanImport");
            this.OnPropertyChanged("CloseButtonText");
            this.OnPropertyChanged("IsViewOnly");
            this.OnPropertyChanged("StandardSampleRates");
            this.OnPropertyChanged("SelectedSampleRate");
            this.OnPropertyChanged("EffectiveFileSampleRate");
            this.OnPropertyChanged("EffectiveBiquads");
            this.OnPropertyChanged("InvertA1A2");
            this.OnPropertyChanged("UnstableCountOriginal");
            this.OnPropertyChanged("UnstableCountFlipped");
            this.OnPropertyChanged("UnstableCountEffective");
            this.OnPropertyChanged("HasUnstableEffective");
            this.OnPropertyChanged("AllStableEffective");
            this.OnPropertyChanged("SignFlipHelpVisible");
            this.OnPropertyChanged("RestoredByFlip");
            this.OnPropertyChanged("AcceptUnstableAcknowledged");
        }

        /// <summary>
        /// Shows a stored import in view-only mode. The acknowledgements are forced true so that
        /// warnings do not block CanImport. The flip is reset because the stored sections are
        /// already the effective ones saved by a previous import.
        /// </summary>
        public void LoadFromFilter(IIRFilter sourceFilter)
        {
            if (sourceFilter == null)
                return;

            IIRFilter.ImportedBiquadsCollection collection = sourceFilter.importedBiquads;

            // Set before ImportedName so that the name assignment below goes through the view-only
            // write-back to the filter.
            IsViewOnly = true;

            ImportedName = sourceFilter.importedName;
            FilePath = "(loaded from configuration)";
            RawText = collection != null ? (collection.rawText ?? "") : "";

            if (Biquads == null)
                Biquads = new ObservableCollection<IIRFilter.ImportedBiquad>();
            else
                Biquads.Clear();

            if (collection != null && collection.biquads != null)
            {
                foreach (IIRFilter.ImportedBiquad biquad in collection.biquads)
                {
                    Biquads.Add(biquad);
                }
            }

            // The stored rate may have been chosen by the user at import time; here it is shown as
            // the detected rate.
            DetectedSampleRate = collection != null ? collection.sampleRate : 0;
            ProjectSampleRate = sourceFilter != null ? sourceFilter.projectSampleRate : 0;

            acceptMismatchAcknowledged = true;
            acceptNoSampleRateAcknowledged = true;
            acceptUnstableAcknowledged = true;

            invertA1A2 = false;
            rebuildEffectiveBiquads();
            recomputeUnstableCounts();

            raiseAllPropertiesChanged();
        }

        /// <summary>
        /// Setting DialogResult closes the window and reports the outcome to the caller of
        /// ShowDialog.
        /// </summary>
        private void ImportButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // CanImport is checked again here rather than relying only on the button's bound
                // enabled state.
                if (
                    filter == null ||
                    !CanImport)
                {
                    DialogResult = false;
                    return;
                }

                // The rate follows the same rule as EffectiveFileSampleRate. ToList takes a
                // snapshot of the sign-adjusted sections, so later rebuilds of EffectiveBiquads do
                // not change what was stored.
                IIRFilter.ImportedBiquadsCollection collection = new IIRFilter.ImportedBiquadsCollection
                {
                    name = string.IsNullOrWhiteSpace(ImportedName) ? "Imported biquads" : ImportedName,
                    sampleRate = DetectedSampleRate > 0 ? DetectedSampleRate : SelectedSampleRate,
                    rawText = RawText,
                    biquads = EffectiveBiquads.ToList()
                };

                filter.importedBiquads = collection;
                // The index is kept equal to the enum's integer value, and the source file name is
                // cleared because the data now lives in the stored collection.
                filter.type = IIRFilter.Type.Imported;
                filter.typeIndex = (int)filter.type;
                filter.sourceFilename = "";

                DialogResult = true;
            }
            catch (Exception ex)
            {
                // On any failure during assignment the dialog closes with a false result, although
                // fields already written to the filter stay as they were set.
                MessageBox.Show("Error during import:\n" + ex.Message, "BRIVEREL", MessageBoxButton.OK, MessageBoxImage.Error);
                DialogResult = false;
            }
        }
    }
}
