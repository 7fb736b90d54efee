/*
 * Plain data holders. BaseJsonModel gives models an id and a reactive error message, and
 * ManifestEntry describes one spreadsheet worksheet export together with a list of per-column
 * ManifestPropertyEntry rules. Each constructor sets every string field to empty rather than null
 * and creates the entries list, so callers can read or append without null checks.
 */
using System.Collections.Generic;
using UnityEngine;
using UniRx;

namespace ZALDELIA
{
    public class BaseJsonModel
    {
        public string id;

        /// <summary>
        /// The reactive property starts with a null value until an error string is pushed into it.
        /// </summary>
        public ReactiveProperty<string> ErrorsRP;

        public BaseJsonModel()
        {
            id = string.Empty;
            ErrorsRP = new ReactiveProperty<string>();
        }

        //subclasses can override

        public virtual void SaveToDB()
        {
            // The base version only logs an error, so a model that must persist has to override
            // this.
            Debug.LogErrorFormat("Class {0} doesn't have SaveToDB() implemented properly yet.", GetType().ToString());
        }
    }




    public class ManifestEntry
    {
        public string exportFileName;
        public string displayName;
        public string spreadsheetId;
        public string worksheetTitle;
        public string image;
        public string type;
        public int startAtRow;

        public List<ManifestPropertyEntry> entries;

        public ManifestEntry()
        {
            this.exportFileName = string.Empty;
            this.displayName = string.Empty;
            this.spreadsheetId = string.Empty;
            this.worksheetTitle = string.Empty;
            this.image = string.Empty;
            this.type = string.Empty;

            entries = new List<ManifestPropertyEntry>();
        }
    }

    public class ManifestPropertyEntry
    {
        public string columnName;
        public string overrideName;
        public string dataType;
        /// <summary>
        /// Untyped bounds that the constructor leaves null, as it does isRequired (false) and
        /// startAtRow (0).
        /// </summary>
        public object minValue;
        public object maxValue;
        public bool isRequired;

        public ManifestPropertyEntry()
        {
            this.columnName = string.Empty;
            this.overrideName = string.Empty;
            this.dataType = string.Empty;
        }
    }
}
