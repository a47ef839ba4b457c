/*
 * Shows one screen of the firmware upgrade flow. Setting Type changes which prompt, progress and
 * version elements are visible and what the prompt says. Percentage and the three version
 * properties each store their value and push it straight into the matching control. The hosting
 * window sets Type at each step and fills in the version strings, and a native progress callback
 * feeds Percentage. Every setter writes to named controls, so none of them may run before
 * InitializeComponent in the constructor.
 */
using DordaTia.Utility;
using System;
using System.Windows;
using System.Windows.Controls;
using Resx = DordaTia.Resx;

namespace DordaTia.Views {
    public partial class UC_Upgrade : UserControl {
        /// <summary>
        /// Only the Type setter writes this field, so the layout matches the last value assigned.
        /// </summary>
        private UpgradeSteps _type;

        /// <summary>
        /// 技嫘奻け⺍揤
        /// </summary>
        public UpgradeSteps Type {
            get { return _type; }
            set {
                _type = value;
                // Every assignment re-runs AdjustUI, even when the value has not changed. Each
                // case writes absolute visibilities, so repeating one gives the same layout.
                AdjustUI();
            }
        }

        /// <summary>
        /// 數呴ゴ地腔階揤
        /// </summary>
        private void AdjustUI() {
            // Each case sets all eleven text and progress elements to Visible or Hidden, never
            // Collapsed. Hidden elements therefore keep their layout space between steps. Prompt
            // texts come from the localized string resources. A value outside the listed steps
            // hits default and keeps the previous layout.
            switch (this._type) {
                case UpgradeSteps.CheckDevice:
                    tb_prompt.Visibility = Visibility.Hidden;
                    tb_updating.Visibility = Visibility.Hidden;
                    tb_percentage.Visibility = Visibility.Hidden;
                    pb_percentage.Visibility = Visibility.Hidden;
                    tb_hadUpgraded.Visibility = Visibility.Hidden;
                    tb_str_currentVersion.Visibility = Visibility.Hidden;
                    tb_currentVersion.Visibility = Visibility.Hidden;
                    tb_str_latestVersion.Visibility = Visibility.Hidden;
                    tb_latestVersion.Visibility = Visibility.Hidden;
                    tb_str_devVersion.Visibility = Visibility.Hidden;
                    tb_devVersion.Visibility = Visibility.Hidden;
                    break;
                // The installed and target versions are shown as a pair, while the device version
                // row stays hidden.
                case UpgradeSteps.DeviceDetected:
                    tb_prompt.Visibility = Visibility.Visible;
                    tb_prompt.Text = Resx.StrResource.updateRequired;
                    tb_updating.Visibility = Visibility.Hidden;
                    tb_percentage.Visibility = Visibility.Hidden;
                    pb_percentage.Visibility = Visibility.Hidden;
                    tb_hadUpgraded.Visibility = Visibility.Hidden;
                    tb_str_currentVersion.Visibility = Visibility.Visible;
                    tb_currentVersion.Visibility = Visibility.Visible;
                    tb_str_latestVersion.Visibility = Visibility.Visible;
                    tb_latestVersion.Visibility = Visibility.Visible;
                    tb_str_devVersion.Visibility = Visibility.Hidden;
                    tb_devVersion.Visibility = Visibility.Hidden;
                    break;
                // The current/latest pair is replaced by the single device version row, which the
                // window fills through DevVersion.
                case UpgradeSteps.NoNeedUpgrade:
                    tb_prompt.Visibility = Visibility.Visible;
                    tb_prompt.Text = Resx.StrResource.noUpdateRequired;
                    tb_updating.Visibility = Visibility.Hidden;
                    tb_percentage.Visibility = Visibility.Hidden;
                    pb_percentage.Visibility = Visibility.Hidden;
                    tb_hadUpgraded.Visibility = Visibility.Visible;
                    tb_hadUpgraded.Text = Resx.StrResource.alreadyLatestFW;
                    tb_str_currentVersion.Visibility = Visibility.Hidden;
                    tb_currentVersion.Visibility = Visibility.Hidden;
                    tb_str_latestVersion.Visibility = Visibility.Hidden;
                    tb_latestVersion.Visibility = Visibility.Hidden;
                    tb_str_devVersion.Visibility = Visibility.Visible;
                    tb_devVersion.Visibility = Visibility.Visible;
                    break;
                // The progress bar and percentage appear next to the version pair, and the prompt
                // text comes from notPowerOffOrUnplug.
                case UpgradeSteps.Upgrade:
                    tb_prompt.Visibility = Visibility.Visible;
                    tb_prompt.Text = Resx.StrResource.notPowerOffOrUnplug;
                    tb_updating.Visibility = Visibility.Visible;
                    tb_percentage.Visibility = Visibility.Visible;
                    pb_percentage.Visibility = Visibility.Visible;
                    tb_hadUpgraded.Visibility = Visibility.Hidden;
                    tb_str_currentVersion.Visibility = Visibility.Visible;
                    tb_currentVersion.Visibility = Visibility.Visible;
                    tb_str_latestVersion.Visibility = Visibility.Visible;
                    tb_latestVersion.Visibility = Visibility.Visible;
                    tb_str_devVersion.Visibility = Visibility.Hidden;
                    tb_devVersion.Visibility = Visibility.Hidden;
                    break;
                // This is the same element layout as NoNeedUpgrade with different texts, so after
                // flashing the version appears in the device version row.
                case UpgradeSteps.End:
                    tb_prompt.Visibility = Visibility.Visible;
                    tb_prompt.Text = Resx.StrResource.updateSuccessful;
                    tb_updating.Visibility = Visibility.Hidden;
                    tb_percentage.Visibility = Visibility.Hidden;
                    pb_percentage.Visibility = Visibility.Hidden;
                    tb_hadUpgraded.Visibility = Visibility.Visible;
                    tb_hadUpgraded.Text = Resx.StrResource.deviceHadUpgraded;
                    tb_str_currentVersion.Visibility = Visibility.Hidden;
                    tb_currentVersion.Visibility = Visibility.Hidden;
                    tb_str_latestVersion.Visibility = Visibility.Hidden;
                    tb_latestVersion.Visibility = Visibility.Hidden;
                    tb_str_devVersion.Visibility = Visibility.Visible;
                    tb_devVersion.Visibility = Visibility.Visible;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Only the Percentage setter writes this field. The value is also handed to the progress
        /// bar, which coerces it into its Minimum to Maximum range, so the stored number and the
        /// bar can differ for out-of-range input.
        /// </summary>
        private double _percentage;

        /// <summary>
        /// 楷冞陶腕
        /// </summary>
        public double Percentage {
            get { return _percentage; }
            set {
                _percentage = value;
                pb_percentage.Value = this._percentage;
            }
        }

        private string _currentVersion;

        /// <summary>
        /// 絞ゴ章童
        /// </summary>
        public string CurrentVersion {
            get { return _currentVersion; }
            set {
                _currentVersion = value;
                // CurrentVersion and LatestVersion feed the pair that is visible only in the
                // DeviceDetected and Upgrade layouts.
                tb_currentVersion.Text = _currentVersion;
            }
        }

        private string _latestVersion;

        /// <summary>
        /// 郔陓章童
        /// </summary>
        public string LatestVersion {
            get { return _latestVersion; }
            set {
                _latestVersion = value;
                tb_latestVersion.Text = this._latestVersion;
            }
        }

        private string _devVersion;

        /// <summary>
        /// 汜傷儂ゴ章童
        /// </summary>
        public string DevVersion {
            get { return _devVersion; }
            set {
                _devVersion = value;
                // This text is visible only in the NoNeedUpgrade and End layouts.
                tb_devVersion.Text = this._devVersion;
            }
        }

        public UC_Upgrade() {
            // InitializeComponent creates the named elements that every property setter writes, so
            // it has to run before any of them.
            InitializeComponent();
        }
    }
}
