/*
 * Moves configuration values between a tree of WinForms controls and the
 * State.CurrentConfiguration dictionary, keyed by each control's string Tag.
 * UpdateControlAndChildren fills controls from the dictionary, and GetValuesControlAndChildren
 * writes them back. Both recurse through every child, and a failing control adds a line to
 * failedTags instead of stopping the walk. Two conversion methods keep five tags in minutes in the
 * dictionary but in seconds on screen. GetValuesReport merges a report norm's parameters, filtered
 * by ImplementedInDsp, into the same dictionary. Static mode flags and trace-based exception
 * reporting are shared process-wide.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Runtime;
using BoPQSmart;

namespace PQSmart.Utilities {
    public static class Utilities {
        #region Member variables
        /// <summary>
        /// Process-wide flags with defaults: IPP off, CA on, DanskSpecial off.
        /// </summary>
        private static bool _iPPMode = false;
        private static bool _cAMode = true;
        private static bool _danskSpecial = false;
        #endregion

        /// <summary>
        /// Controls with a null Tag are skipped, but their children are still visited. The Tag must
        /// be a string, because the cast runs before the try.
        /// </summary>
        public static void UpdateControlAndChildren(List<string> failedTags, Control c) {
            if (c.Tag != null) {
                string name = (string)c.Tag;
                try {
                    Type type = c.GetType();
                    // Matching is on the exact runtime type, so a subclass of any of these
                    // controls falls through to the generic Text branch.
                    if (type.Equals(typeof(NumericTextBox))) {
                        // we want to round to 2 decimals for display
                        ((NumericTextBox)c).Text = Math.Round((double)State.CurrentConfiguration[name], 2).ToString();
                    }

                    else if (type.Equals(typeof(NumericUpDown))) {
                        // convert to seconds if needed 
                        ((NumericUpDown)c).Value = ConvertMinutesToSecondsIfNeeded((double)State.CurrentConfiguration[name], name);
                    }
                    else if (type.Equals(typeof(RadioButton))) {
                        // Only radio buttons check for the key first, so a missing key leaves them
                        // unchanged. In the other branches a missing key throws, and the catch
                        // records it.
                        if (State.CurrentConfiguration.ContainsKey(name))
                            ((RadioButton)c).Checked = State.CurrentConfiguration[name].Equals("1");

                    }

                    else if (type.Equals(typeof(CheckBox))) {
                        ((CheckBox)c).Checked = State.CurrentConfiguration[name].Equals("1");
                    }
                    else if (type.Equals(typeof(ComboBox))) {
                        ComboBox cBox = (ComboBox)c;
                        bool setItem = false;
                        foreach (object o in cBox.Items) {
                            // Norms match by internal name, plain items by their text, as
                            // GetValuesControlAndChildren stores them.
                            ViewObjects.ViewReportNorm rn = o as ViewObjects.ViewReportNorm;
                            // The loop does not break, so if several items match, the last one
                            // stays selected.
                            if ((rn != null ? rn.NormNameInternal : o.ToString()).Equals(State.CurrentConfiguration[name])) {
                                cBox.SelectedItem = o;
                                setItem = true;
                            }
                        }
                        // No match means the stored value is not offered in the list, which is
                        // reported instead of leaving a stale selection.
                        if (!setItem) {
                            throw new Exception("Report norm " + State.CurrentConfiguration[name] + " not supported");
                        }
                    }
                    else {
                        c.Text = State.CurrentConfiguration[name].ToString();
                    }
                }
                catch (Exception exc) {
                    // Each entry reads as "tag message" plus a newline, ready to be joined into
                    // one report.
                    failedTags.Add(name + " " + exc.Message + Environment.NewLine);
                }
            }

            // Continue for children
            foreach (Control ctrl in c.Controls) {
                UpdateControlAndChildren(failedTags, ctrl);
            }
        }

        /// <summary>
        /// Applies to B6, B8, B9, C0 and C1. For example, 1.5 minutes gives 90 seconds. Math.Round
        /// defaults to banker's rounding, so 30.5 seconds becomes 30, not 31.
        /// </summary>
        public static decimal ConvertMinutesToSecondsIfNeeded(double value, string tag) {
            if (tag.Equals("B6") || tag.Equals("B8") || tag.Equals("B9") || tag.Equals("C0") || tag.Equals("C1")) {
                return (decimal)Math.Round(value * 60);
            }
            else {
                return (decimal)value;
            }
        }
        /// <summary>
        /// This is the inverse of the conversion above, without rounding. For example, 100 seconds
        /// gives 1.6667 minutes, which converts back to 100 on the next load.
        /// </summary>
        public static double ConvertSecondsToMinutesIfNeeded(decimal value, string tag) {
            if (tag.Equals("B6") || tag.Equals("B8") || tag.Equals("B9") || tag.Equals("C0") || tag.Equals("C1")) {
                return (double)value / 60;
            }
            else {
                return (double)value;
            }
        }

        /// <summary>
        /// A tag is written back only if it is a known system parameter. Unknown tags are recorded
        /// as failures, and nothing is stored for them.
        /// </summary>
        public static void GetValuesControlAndChildren(List<string> failedTags, Control c) {
            if (c.Tag != null) {
                string tag = (string)c.Tag;
                try {
                    if (!ZalraNo.Parsing.Parser.SysParams.ContainsKey(tag))
                        throw new Exception("Parameter doesn't exist!");

                    Type type = c.GetType();
                    if (type.Equals(typeof(NumericTextBox))) {
                        // Parsing uses the current culture. Empty or non-numeric text throws
                        // FormatException, which ends up in failedTags.
                        double value = double.Parse(((NumericTextBox)c).Text);
                        State.CurrentConfiguration[tag] = value;
                    }
                    else if (type.Equals(typeof(NumericUpDown))) {
                        State.CurrentConfiguration[tag] = ConvertSecondsToMinutesIfNeeded(((NumericUpDown)c).Value, tag);
                    }
                    else if (type.Equals(typeof(CheckBox))) {
                        // The check state is stored as the string "1" or "0", which is what
                        // UpdateControlAndChildren compares against when loading.
                        State.CurrentConfiguration[tag] = ((CheckBox)c).Checked ? "1" : "0";
                    }
                    else if (type.Equals(typeof(RadioButton))) {
                        State.CurrentConfiguration[tag] = ((RadioButton)c).Checked ? "1" : "0";
                    }
                    else if (type.Equals(typeof(ComboBox))) {
                        // Combo boxes are accepted only for string-typed parameters.
                        if (ZalraNo.Parsing.Parser.SysParams[tag].Type == ZalraNo.Parsing.Parameter.ParameterType.IString) {
                            // C8 lists ViewReportNorm objects, and it stores their internal name
                            // so that the load path can find the same item again. If nothing is
                            // selected, the dereference throws and the catch records it.
                            if (tag.Equals("C8")) {
                                ComboBox cb = (ComboBox)c;
                                ViewObjects.ViewReportNorm vrn = (ViewObjects.ViewReportNorm)cb.SelectedItem;
                                State.CurrentConfiguration[tag] = vrn.NormNameInternal;
                            }
                            else {
                                State.CurrentConfiguration[tag] = ((ComboBox)c).SelectedItem.ToString();
                            }
                        }
                        else {
                            throw new Exception("combo box, but not a string");
                        }
                    }
                    else {
                        // Any other control's Text is stored only for string parameters. Numeric
                        // parameters must come from one of the numeric controls above.
                        if (ZalraNo.Parsing.Parser.SysParams[tag].Type == ZalraNo.Parsing.Parameter.ParameterType.IString) {
                            State.CurrentConfiguration[tag] = c.Text;
                        }
                        else {
                            throw new Exception("not a string");
                        }
                    }
                }
                catch (Exception exc) {
                    failedTags.Add(tag + " " + exc.Message + Environment.NewLine);
                }
            }
            // Children are visited even when the parent's tag failed.
            foreach (Control child in c.Controls) {
                GetValuesControlAndChildren(failedTags, child);
            }
        }

        /// <summary>
        /// The norm must be a key in State.ReportNorms. The lookup is outside any try, so a missing
        /// norm throws to the caller. Keys that the DSP filter rejects are ignored, and
        /// configuration keys not in the norm keep their values.
        /// </summary>
        internal static void GetValuesReport(string norm) {
            ZalraNo.Model.Event.ParameterCollection pc = State.ReportNorms[norm];

            foreach (string pcKey in pc.Keys) {
                // Only take the Keys that are implemented in the dsp
                if (ImplementedInDsp(pcKey)) {
                    // If this key also exists in the Current Configuration (we e.g. load from events
                    // in the v 1.4 software and only a subset of the keys need to be available. Instad of
                    // checking the keys one by one, we just flag the report norm as V1.4 in the Tag property
                    // and just replace existing keys. The PqChecker part in PadTool 1.5 will just chose to use
                    // the sag voltqage parameters B4 and B5 but not the "MainsVariationLimit: B2 and "Minimum MTRT"
                    if (State.CurrentConfiguration.ContainsKey(pcKey))
                        State.CurrentConfiguration[pcKey] = pc[pcKey];
                    else
                        State.CurrentConfiguration.Add(pcKey, pc[pcKey]);
                }
            }

        }

        /// <summary>
        /// Returns true for the listed two-character codes, or for any key that parses as an
        /// integer from 1 to 63. For example, "12" and "07" pass, while "0", "64" and "7C" do not.
        /// </summary>
        public static bool ImplementedInDsp(string key) {
            switch (key) {
                case "70":
                case "71":
                case "72":
                case "74":
                case "75":
                case "76":
                case "77":
                case "7B":
                case "7D":
                case "7E":
                case "7F":
                case "A0":
                case "A1":
                case "A2":
                case "A3":
                case "A4":
                case "A5":
                case "A6":
                case "A7":
                case "A8":
                case "A9":
                case "AA":
                case "AB":
                case "AC":
                case "AD":
                case "AE":
                case "AF":
                case "AH":
                case "B0":
                case "B1":
                case "B3":
                case "B4":
                case "B5":
                case "B6":
                case "B7":
                case "B9":
                case "BC":
                case "BF":
                case "BG":
                case "BH":
                case "C0":
                case "C1":
                case "C2":
                case "C4":
                case "C5":
                case "C6":
                case "C8":
                case "C9":
                case "CA":
                case "CB":
                case "CC":
                case "CE":
                case "D0":
                case "D1":
                case "D3":
                case "D4":
                case "D5":
                case "DI":
                case "DJ":
                case "DK":
                case "U0":
                case "U1":
                    return true;
                default:
                    int i = -1;
                    // int.TryParse also accepts a leading sign and surrounding whitespace, so " 5"
                    // passes as 5.
                    if (int.TryParse(key, out i)) {
                        if (i > 0 && i < 64)
                            return true;
                    }
                    break;
            }
            return false;
        }

        #region Properties
        public static bool IPPMode {
            get { return _iPPMode; }
            set { _iPPMode = value; }
        }
        public static bool CAMode {
            get { return _cAMode; }
            set { _cAMode = value; }
        }

        public static bool DanskSpecial {
            get { return _danskSpecial; }
            set { _danskSpecial = value; }
        }

        #endregion

        /// <summary>
        /// Gives a very short handleing of and exception in the entire software
        /// </summary>
        /// <param name="exc"></param>
        public static void HandleException(Exception exc) {
            // The "E" category means only a TextboxTraceListener created with category "E" shows
            // these messages, prefixed with ">".
            System.Diagnostics.Trace.WriteLine(exc.Message, "E");
            try {
                // The type match is exact, so subclasses of PQSmartAppException are not echoed.
                // The empty catch means a failure while tracing the inner message never escapes
                // the handler.
                if (exc.InnerException != null && exc.InnerException.GetType().Equals(typeof(BoPQSmart.Exceptions.PQSmartAppException)))
                    System.Diagnostics.Trace.WriteLine("   " + exc.InnerException.Message, "E");
            }
            catch {
            }
        }
    }
}
