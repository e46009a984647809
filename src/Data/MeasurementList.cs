using System;
using System.IO;
using System.Collections.Generic;

using NLog;

namespace telmeren.Ikelo.Data
{
    /// <summary>
    /// A list of Info entries that each Add re-sorts newest first. Entries are matched by file
    /// name, so the Add overloads skip or report a file that is already present.
    /// </summary>
    public class MeasurementList : List<Measurement.Info>
    {
        #region Events

        // new measurement added
        public event MeasurementAddedEventHandler? MeasurementAdded;
        public delegate void MeasurementAddedEventHandler(object sender, MeasurementEventArgs e);
        protected void OnMeasurementAdded(Measurement.Info? m)
        {
            // Info is null when several entries were added in one call.
            MeasurementAdded?.Invoke(this, new(m));
        }

        // measurement updated
        public event MeasurementChangedEventHandler? MeasurementChanged;
        public delegate void MeasurementChangedEventHandler(object sender, MeasurementEventArgs e);
        protected void OnMeasurementChanged(Measurement.Info m)
        {
            MeasurementChanged?.Invoke(this, new(m));
        }

        // measurement deleted
        public event MeasurementDeletedEventHandler? MeasurementDeleted;
        public delegate void MeasurementDeletedEventHandler(object sender, MeasurementEventArgs e);
        protected void OnMeasurementDeleted(Measurement.Info m)
        {
            MeasurementDeleted?.Invoke(this, new(m));
        }

        #endregion

        #region Private data
        private static NLog.Logger nLogger = LogManager.GetCurrentClassLogger();

        private bool showErrors = true;
        #endregion

        public MeasurementList() { }

        /// <summary>
        /// Loads every archive in the folder at construction. Throws if the folder does not exist.
        /// </summary>
        public MeasurementList(string pathData) : this()
        {
            AddFromPath(pathData);
        }

        /// <summary>
        /// Should measurements with errors be displayed in the list
        /// </summary>
        public bool ShowErrors { get => showErrors; set => showErrors = value; }

        /// <summary>
        /// Reads all measurements from a path into the list
        /// </summary>
        /// <param name="pathData">Measurement data path</param>
        public void AddFromPath(string pathData)
        {
            nLogger.Info("loading existing clients from " + pathData);

            DirectoryInfo dir = new(pathData);

            // Only the top folder is read; subfolders are not searched.
            FileInfo[] files = dir.GetFiles();

            // The extension test is case-sensitive, so a file ending in .C8Z is skipped.
            foreach (FileInfo x in files)
            {
                // single extraction
                if (x.Extension == ".c8z")
                {
                    // A damaged archive is logged and skipped, so one bad file does not stop the
                    // listing.
                    try
                    {
                        // extract just info, without loading the entire measurement
                        Measurement.Info info = Measurement.GetInfo(x.FullName);

                        if (showErrors || !info.Errors)
                        {
                            // Goes through Add(Info), so each file raises MeasurementAdded and
                            // re-sorts the list.
                            Add(info);
                        }
                    }
                    catch (Exception ex)
                    {
                        nLogger.Error(ex, "ERROR - LOADING DATA FILE {0}", x.FullName);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a measurement to the list
        /// If it exists it overwrites it
        /// </summary>
        public void Add(Measurement m)
        {
            // Reads the archive back from disk, so the measurement must already be saved at
            // FileName; otherwise GetInfo throws.
            Measurement.Info info = Measurement.GetInfo(m.FileName);

            if (Contains(info))
            {
                this[IndexOf(info)] = info;
                OnMeasurementChanged(info);
            }
            else
            {
                Add(info);
            }

            SortByMeasurementDate();
        }

        /// <summary>
        /// Adds measuments from an array
        /// </summary>
        public void Add(Measurement.Info[] infos)
        {
            // Duplicates are dropped without a changed event. One added event with null Info
            // follows, even if nothing was added.
            foreach (Measurement.Info x in infos)
            {
                if (!Contains(x))
                    base.Add(x);
            }
            SortByMeasurementDate();
            OnMeasurementAdded(null);
        }

        /// <summary>
        /// Add a meausrement to the list
        /// </summary>
        /// <param name="info">Info about the measurement</param>
        public void Add(Measurement.Info info)
        {
            // A file already in the list raises MeasurementChanged instead of being added again,
            // and the old Info stays.
            if (Contains(info))
            {
                OnMeasurementChanged(info);
                return;
            }

            base.Add(info);
            SortByMeasurementDate();

            OnMeasurementAdded(info);
        }

        public void Delete(Measurement.Info m)
        {
            // remove the file from disk
            try
            {
                Measurement.Delete(m.FileName);
            }
            catch(Exception x)
            {
                (new Forms.Prompt("Error removing measurement")).ShowDialog();
                nLogger.Error(x, "Error removing measurement file");
                return;
            }

            // remove it from list
            Remove(m);

            // raise event
            OnMeasurementDeleted(m);
        }

        /// <summary>
        /// Reloads info about a measurement
        /// Usefull for when a measurement has been updated
        /// </summary>
        public void Reload(Measurement m)
        {
            // Returning right after the change is required, because the list is modified during
            // enumeration and continuing the foreach would throw. No event is raised, the list is
            // not re-sorted, and a file not in the list is not added.
            foreach (Measurement.Info x in this)
            {
                if (x.FileName == m.FileName)
                {
                    Remove(x);
                    base.Add(Measurement.GetInfo(m.FileName));
                    return;
                }
            }
        }

        /// <summary>
        /// Filters the list by the given search values
        /// </summary>
        /// <param name="Name">Part of the client name</param>
        /// <param name="Address">Part of the client address</param>
        /// <param name="DateBirth">Part of the client birth date</param>
        /// <param name="gender">Client gender</param>
        /// <returns>A MeasurementList with all the elements that include the searching string</returns>
        public MeasurementList Filter(string Name, string Address, string DateBirth, Gender.Values gender = Gender.Values.genderALL)
        {
            // if no search request return the existing object
            if (Name == "" && Address == "" && DateBirth == "" && gender == Gender.Values.genderALL)
            {
                // Returns this list itself, not a copy, so changes to the result affect the
                // original.
                return this;
            }

            // make a new list
            MeasurementList ml = new();

            // run the search
            foreach (Measurement.Info x in this)
            {
                // An empty search string matches everything. The birth date is matched against its
                // default ToString, which follows the current culture.
                if (x.Client.DateBirth.ToString().Contains(DateBirth.ToUpper()) &&
                    x.Client.AddressLine.ToUpper().Contains(Address.ToUpper()) &&
                    x.Client.Name.ToUpper().Contains(Name.ToUpper()) &&
                    ((gender == Gender.Values.genderALL) || (x.Client.Gender.Value == gender)))
                {
                    ml.Add(x);
                }
            }
            return ml;
        }

        /// <summary>
        /// Both bounds are inclusive and compare the full date and time, so a max at midnight
        /// excludes later measurements that day. Always returns a new list.
        /// </summary>
        public MeasurementList Filter(System.DateTime dateMeasurementMin, System.DateTime dateMeasurementMax)
        {
            MeasurementList ml = new();
            foreach (Measurement.Info x in this)
            {
                if((x.MeasurementDate >= dateMeasurementMin) && (x.MeasurementDate <= dateMeasurementMax))
                {
                    ml.Add(x);
                }
            }

            return ml;
        }

        /// <summary>
        /// Sorts the list by the measurement date
        /// </summary>
        public void SortByMeasurementDate()
        {
            // Sorts with Info.CompareTo, newest first. List.Sort is not stable, so entries with
            // equal dates may swap places.
            Sort();
        }

    }
}
