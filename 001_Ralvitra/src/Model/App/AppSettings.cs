/*
 * A settings row for the application, stored through SQLite-net and exposed as a Prism
 * BindableBase, so each setter raises change notification through SetProperty. All three name
 * templates pass through the same check. A value is kept only when its highest numbered
 * placeholder is {0} and the literal "{0}" appears in it. A value without placeholders keeps its
 * text before any brace and gets "{0}" appended. Anything else falls back to the built-in default.
 */
using Ralvitra.Model.Settings;
using Prism.Mvvm;
using SQLite;
using System.Linq;
using System.Text.RegularExpressions;

namespace Ralvitra.Model.App
{
    public class AppSettings : BindableBase
    {
        #region private fields

        private string projectNameTemplate = "Project {0}";
        private string sessionNameTemplate = "Session {0}";
        private string locationNameTemplate = "Location {0}";

        #endregion private fields

        #region public properties

        /// <summary>
        /// SQLite-net assigns this key when the row is inserted.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int AppSettingsId { get; set; }

        /// <summary>
        /// This indexed column links the settings to a system row.
        /// </summary>
        [Indexed]
        public int AppSystemId { get; set; }

        /// <summary>
        /// Stays null until a project has been recorded.
        /// </summary>
        public int? LastProjectId { get; set; }

        public int? LastUsedDeviceId { get; set; }

        public UnitSystem MeasuringUnits { get; set; }

        public string ProjectNameTemplate
        {
            get => projectNameTemplate;
            set
            {
                // Matches a single brace followed by a digit, skipping escaped "{{" pairs. The
                // lazy group at the end matches nothing, so each match is short, such as "{0" or
                // "{{{1".
                MatchCollection r1 = Regex.Matches(value, @"(?<!\{)(?>\{\{)*\{\d(.*?)");

                // max is one more than the largest placeholder digit found, or 0 when none is
                // found: "Project {0} {1}" gives 2 and "Project {0}" gives 1.
                int max = r1.OfType<Match>().Select(m => m.Value).Distinct().Count() == 0 ? 0 :
                    r1.OfType<Match>().Select(m => m.Value).Distinct().Select(m => int.Parse(m.Replace("{", string.Empty))).Max() + 1;

                // A format such as "Run {0:D3}" also gives max 1, but it lacks the literal "{0}",
                // so it falls through to the default.
                if (max == 1 && value.Contains("{0}"))
                    SetProperty(ref projectNameTemplate, value);
                else if (max == 0)
                {
                    // Everything from the first brace on is cut off: "Project {x}" becomes
                    // "Project {0}", and "Job" becomes "Job{0}".
                    string tempValue = value.Split('{').First() + "{0}";
                    SetProperty(ref projectNameTemplate, tempValue);
                }
                else
                {
                    // Used when a placeholder above {0} appears, or when {0} appears only with a
                    // format.
                    string tempValue = "Project {0}";
                    SetProperty(ref projectNameTemplate, tempValue);
                }
            }
        }

        public string SessionNameTemplate
        {
            get => sessionNameTemplate;
            set
            {
                MatchCollection r1 = Regex.Matches(value, @"(?<!\{)(?>\{\{)*\{\d(.*?)");

                int max = r1.OfType<Match>().Select(m => m.Value).Distinct().Count() == 0 ? 0 :
                    r1.OfType<Match>().Select(m => m.Value).Distinct().Select(m => int.Parse(m.Replace("{", string.Empty))).Max() + 1;

                if (max == 1 && value.Contains("{0}"))
                    SetProperty(ref sessionNameTemplate, value);
                else if (max == 0)
                {
                    // As for the project template, text from the first brace on is dropped.
                    string tempValue = value.Split('{').First() + "{0}";
                    SetProperty(ref sessionNameTemplate, tempValue);
                }
                else
                {
                    string tempValue = "Session {0}";
                    SetProperty(ref sessionNameTemplate, tempValue);
                }
            }
        }

        /// <summary>
        /// Holds locationNameTemplate and uses the same checks as the other two templates, with
        /// "Location {0}" as its default.
        /// </summary>
        public string LocaionNameTemplate
        {
            get => locationNameTemplate;
            set
            {
                MatchCollection r1 = Regex.Matches(value, @"(?<!\{)(?>\{\{)*\{\d(.*?)");

                int max = r1.OfType<Match>().Select(m => m.Value).Distinct().Count() == 0 ? 0 :
                    r1.OfType<Match>().Select(m => m.Value).Distinct().Select(m => int.Parse(m.Replace("{", string.Empty))).Max() + 1;

                if (max == 1 && value.Contains("{0}"))
                    SetProperty(ref locationNameTemplate, value);
                else if (max == 0)
                {
                    string tempValue = value.Split('{').First() + "{0}";
                    SetProperty(ref locationNameTemplate, tempValue);
                }
                else
                {
                    string tempValue = "Location {0}";
                    SetProperty(ref locationNameTemplate, tempValue);
                }
            }
        }

        #endregion public properties
    }
}
