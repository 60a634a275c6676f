using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Zoo.Models
{
    /// <summary>
    /// The base of every model: the fields each record shares, the change log that the setters
    /// write to, and the Copy, Compare, IsEqual and Clone steps the derived models build on.
    /// </summary>
    public class ZooBase : INotifyPropertyChanged
    {
        private Guid _id = Guid.Empty;
        private string _name = string.Empty;
        private DateTime _createdDate = DateTime.Now;
        private string _createdBy = string.Empty;
        private DateTime _updatedDate = DateTime.Now;
        private string _updatedBy = string.Empty;
        private ObservableCollection<Change> _changes = new ObservableCollection<Change>();

        public event PropertyChangedEventHandler PropertyChanged;

        public ZooBase() { }

        /// <summary>
        /// Takes the base fields of original without logging them, and a copy of its change log.
        /// </summary>
        public ZooBase(ZooBase original)
        {
            if (original == null) return;
            original.CloneBase(this);
        }

        public Guid Id
        {
            get { return _id; }
            set
            {
                if (_id != value)
                {
                    AddChange(nameof(Id), value.ToString(), _id.ToString());
                    _id = value;
                    RaisePropertyChanged(nameof(Id));
                }
            }
        }

        public string Name
        {
            get { return _name ?? (_name = string.Empty); }
            set
            {
                if (_name != value)
                {
                    AddChange(nameof(Name), value, _name);
                    _name = value;
                    RaisePropertyChanged(nameof(Name));
                }
            }
        }

        public DateTime CreatedDate
        {
            get { return _createdDate; }
            set
            {
                if (_createdDate != value)
                {
                    AddChange(nameof(CreatedDate), value.ToString(), _createdDate.ToString());
                    _createdDate = value;
                    RaisePropertyChanged(nameof(CreatedDate));
                }
            }
        }

        public string CreatedBy
        {
            get { return _createdBy ?? (_createdBy = string.Empty); }
            set
            {
                if (_createdBy != value)
                {
                    AddChange(nameof(CreatedBy), value, _createdBy);
                    _createdBy = value;
                    RaisePropertyChanged(nameof(CreatedBy));
                }
            }
        }

        public DateTime UpdatedDate
        {
            get { return _updatedDate; }
            set
            {
                if (_updatedDate != value)
                {
                    AddChange(nameof(UpdatedDate), value.ToString(), _updatedDate.ToString());
                    _updatedDate = value;
                    RaisePropertyChanged(nameof(UpdatedDate));
                }
            }
        }

        public string UpdatedBy
        {
            get { return _updatedBy ?? (_updatedBy = string.Empty); }
            set
            {
                if (_updatedBy != value)
                {
                    AddChange(nameof(UpdatedBy), value, _updatedBy);
                    _updatedBy = value;
                    RaisePropertyChanged(nameof(UpdatedBy));
                }
            }
        }

        /// <summary>
        /// False when the children were not loaded with the object; a save then leaves them alone.
        /// </summary>
        public bool IsFullyLoaded { get; set; } = true;

        public bool IsDirty => Changes.Any();

        public ObservableCollection<Change> Changes
        {
            get { return _changes ?? (_changes = new ObservableCollection<Change>()); }
            set { _changes = value ?? new ObservableCollection<Change>(); }
        }

        protected void AddChange(string key, string currentValue, string originalValue)
        {
            if (Change.TrackingOff) return;
            Changes.Add(new Change { Key = key, CurrentValue = currentValue, OriginalValue = originalValue });
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Writes the fields found in items directly: nothing is logged and no event is raised.
        /// </summary>
        internal void PrivateFill(Dictionary<string, object> items)
        {
            if (items.TryGetValue(nameof(Id), out object id)) _id = (Guid)id;
            if (items.TryGetValue(nameof(Name), out object name)) _name = (string)name;
            if (items.TryGetValue(nameof(CreatedDate), out object createdDate)) _createdDate = (DateTime)createdDate;
            if (items.TryGetValue(nameof(CreatedBy), out object createdBy)) _createdBy = (string)createdBy;
            if (items.TryGetValue(nameof(UpdatedDate), out object updatedDate)) _updatedDate = (DateTime)updatedDate;
            if (items.TryGetValue(nameof(UpdatedBy), out object updatedBy)) _updatedBy = (string)updatedBy;
        }

        /// <summary>
        /// Assigns the base fields of original through the setters, so each difference is logged.
        /// </summary>
        public virtual void Copy(ZooBase original, bool CopyChildren = true)
        {
            if (original == null || this == original) return;
            AssignBase(original);
        }

        public virtual bool IsEqual(ZooBase Model)
        {
            return Model != null
                && Id == Model.Id
                && Name == Model.Name
                && CreatedDate == Model.CreatedDate
                && CreatedBy == Model.CreatedBy
                && UpdatedDate == Model.UpdatedDate
                && UpdatedBy == Model.UpdatedBy;
        }

        /// <summary>
        /// Brings the base fields into line with Original through the setters, logging each one
        /// that differs.
        /// </summary>
        public virtual void Compare(ZooBase Original, bool IncludeChildren = true)
        {
            if (Original == null) return;
            AssignBase(Original);
        }

        private void AssignBase(ZooBase original)
        {
            Id = original.Id;
            Name = original.Name;
            CreatedDate = original.CreatedDate;
            CreatedBy = original.CreatedBy;
            UpdatedDate = original.UpdatedDate;
            UpdatedBy = original.UpdatedBy;
        }

        public virtual ZooBase Clone()
        {
            ZooBase ret = new ZooBase();
            Clone(ret);
            return ret;
        }

        /// <summary>
        /// Writes the base fields, IsFullyLoaded and a copy of the change log straight into target.
        /// </summary>
        public virtual void Clone(ZooBase target)
        {
            CloneBase(target);
        }

        private void CloneBase(ZooBase target)
        {
            target._id = _id;
            target._name = _name;
            target._createdDate = _createdDate;
            target._createdBy = _createdBy;
            target._updatedDate = _updatedDate;
            target._updatedBy = _updatedBy;
            target.IsFullyLoaded = IsFullyLoaded;
            target._changes = new ObservableCollection<Change>(Changes);
        }
    }
}
