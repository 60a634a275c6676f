/*
 * Keeps a zoo record in which every property setter logs the new and old value through AddChange
 * before it raises a change notification, so edits leave a trail in the change list that the base
 * class holds. AnimalsChanged watches the animal collection, and the Animals setter moves that
 * handler whenever the collection is swapped. Copy, CopyToInstance, Compare and the copying
 * constructor assign through the setters and so log what differs. PrivateFill and Clone write the
 * backing fields directly. Clone and Copy take a snapshot of a change list before copying and
 * write it back afterwards.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Zoo.Models
{
    public class Zoo : ZooBase, Interfaces.IAddress, Interfaces.IVersion
    {
        /// <summary>
        /// Created up front, and the getter recreates it after a null has been stored, so a read
        /// never returns null.
        /// </summary>
        private Aquarium _onSiteAquarium = new Aquarium();
        private ObservableCollection<Animal> _animals = new ObservableCollection<Animal>();
        private string _addressLine1 = string.Empty;
        private string _addressLine2 = string.Empty;
        private string _city = string.Empty;
        private string _state = string.Empty;
        private string _zip = string.Empty;
        private string _phoneNumber = string.Empty;
        private int _version = 0;
        private System.Guid _versionId = System.Guid.Empty;

        /// <summary>
        /// Hooks the handler onto the collection created by the field initializer, so additions and
        /// removals are logged from the start.
        /// </summary>
        public Zoo() : base()
        {
            _animals.CollectionChanged += AnimalsChanged;
        }
        /// <summary>
        /// Detaches the handler from whatever collection the field holds when the object is
        /// finalized.
        /// </summary>
        ~Zoo()
        {
            if (_animals != null)
            {
                _animals.CollectionChanged -= AnimalsChanged;
            }
        }
        /// <summary>
        /// Only the base state comes from original; every field declared here keeps its default
        /// value.
        /// </summary>
        public Zoo(ZooBase original) : base(original)
        {
            _animals.CollectionChanged += AnimalsChanged;
        }
        /// <summary>
        /// Assigns through the setters, so each value that differs from the defaults is logged as a
        /// change on the new object. The animals are cloned into a fresh collection that the
        /// Animals setter installs and hooks.
        /// </summary>
        public Zoo(Zoo original) : base(original)
        {
            this.OnSiteAquarium = original.OnSiteAquarium.Clone() as Aquarium;
            ObservableCollection<Animal> animals = new ObservableCollection<Animal>();
            foreach (Animal item in original.Animals) { animals.Add(item.Clone() as Animal); }
            this.Animals = animals;
            this.AddressLine1 = original.AddressLine1;
            this.AddressLine2 = original.AddressLine2;
            this.City = original.City;
            this.State = original.State;
            this.Zip = original.Zip;
            this.PhoneNumber = original.PhoneNumber;
            this.Version = original.Version;
            this.VersionId = original.VersionId;
        }

        public Aquarium OnSiteAquarium
        {
            get
            {
                if (_onSiteAquarium == null) _onSiteAquarium = new Aquarium();
                return _onSiteAquarium;
            }

            set
            {
                if (_onSiteAquarium != value)
                {
                    // A change is logged only when the Ids differ. Swapping in another instance
                    // with the same Id raises the notification but logs nothing. A null value is
                    // logged as an empty Guid, and the next read through the getter replaces the
                    // null with a new Aquarium.
                    if (_onSiteAquarium?.Id != value?.Id)
                    {
                        AddChange(nameof(OnSiteAquarium), value?.Id.ToString() ?? System.Guid.Empty.ToString(), _onSiteAquarium?.Id.ToString() ?? System.Guid.Empty.ToString());
                    }
                    _onSiteAquarium = value;
                    RaisePropertyChanged(nameof(OnSiteAquarium));
                }
            }
        }
        public ObservableCollection<Animal> Animals
        {
            get
            {
                if (_animals == null)
                {
                    _animals = new ObservableCollection<Animal>();
                    _animals.CollectionChanged += AnimalsChanged;
                }
                return _animals;
            }

            set
            {
                if (_animals != value)
                {
                    // Unhooking the outgoing collection stops its later edits from being logged
                    // against this zoo.
                    if (_animals != null) _animals.CollectionChanged -= AnimalsChanged;

                    // Only counts are logged, not contents. Replacing a three-animal collection
                    // with a five-animal one logs "5" as new and "3" as old, and a null counts as
                    // "0".
                    AddChange(nameof(Animals), value?.Count.ToString() ?? "0", _animals?.Count.ToString() ?? "0");

                    _animals = value;

                    if (_animals != null) _animals.CollectionChanged += AnimalsChanged;

                    RaisePropertyChanged(nameof(Animals));
                }
            }
        }
        public string AddressLine1
        {
            get
            {
                // Each string getter turns a null field into an empty string, so a null stored by
                // a setter or by PrivateFill reads back as empty.
                if (_addressLine1 == null) _addressLine1 = string.Empty;
                return _addressLine1;
            }

            set
            {
                // Equal strings skip logging and notification, so assigning the same text again
                // changes nothing.
                if (_addressLine1 != value)
                {
                    AddChange(nameof(AddressLine1), value, _addressLine1);
                    _addressLine1 = value;
                    RaisePropertyChanged(nameof(AddressLine1));
                }
            }
        }
        public string AddressLine2
        {
            get
            {
                if (_addressLine2 == null) _addressLine2 = string.Empty;
                return _addressLine2;
            }

            set
            {
                if (_addressLine2 != value)
                {
                    AddChange(nameof(AddressLine2), value, _addressLine2);
                    _addressLine2 = value;
                    RaisePropertyChanged(nameof(AddressLine2));
                }
            }
        }
        public string City
        {
            get
            {
                if (_city == null) _city = string.Empty;
                return _city;
            }

            set
            {
                if (_city != value)
                {
                    AddChange(nameof(City), value, _city);
                    _city = value;
                    RaisePropertyChanged(nameof(City));
                }
            }
        }
        public string State
        {
            get
            {
                if (_state == null) _state = string.Empty;
                return _state;
            }

            set
            {
                if (_state != value)
                {
                    AddChange(nameof(State), value, _state);
                    _state = value;
                    RaisePropertyChanged(nameof(State));
                }
            }
        }
        public string Zip
        {
            get
            {
                if (_zip == null) _zip = string.Empty;
                return _zip;
            }

            set
            {
                if (_zip != value)
                {
                    AddChange(nameof(Zip), value, _zip);
                    _zip = value;
                    RaisePropertyChanged(nameof(Zip));
                }
            }
        }
        public string PhoneNumber
        {
            get
            {
                if (_phoneNumber == null) _phoneNumber = string.Empty;
                return _phoneNumber;
            }

            set
            {
                if (_phoneNumber != value)
                {
                    AddChange(nameof(PhoneNumber), value, _phoneNumber);
                    _phoneNumber = value;
                    RaisePropertyChanged(nameof(PhoneNumber));
                }
            }
        }
        public int Version
        {
            get
            {
                return _version;
            }

            set
            {
                if (_version != value)
                {
                    // The values are logged as text. Going from 2 to 3 logs "3" as new and "2" as
                    // old.
                    AddChange(nameof(Version), value.ToString(), _version.ToString());
                    _version = value;
                    RaisePropertyChanged(nameof(Version));
                }
            }
        }
        public System.Guid VersionId
        {
            get
            {
                return _versionId;
            }

            set
            {
                if (_versionId != value)
                {
                    AddChange(nameof(VersionId), value.ToString(), _versionId.ToString());
                    _versionId = value;
                    RaisePropertyChanged(nameof(VersionId));
                }
            }
        }

        public override void Copy(ZooBase originalBase, bool CopyChildren = true)
        {
            // Scalars are assigned through the setters, so each difference is logged on this
            // instance. The snapshot is taken from original's change list and is written back to
            // original at the end.
            Zoo original = originalBase as Zoo;
            // Copying an instance onto itself, or from a model that is not a Zoo, does nothing.
            if (original == null || this == original) return;

            // each level needs to call the base objects methods
            base.Copy(original, CopyChildren);

            // save off the change tracking
            ObservableCollection<Change> changes = new ObservableCollection<Change>(original.Changes.ToList());

            // Copy this Zoo
            this.AddressLine1 = original.AddressLine1;
            this.AddressLine2 = original.AddressLine2;
            this.City = original.City;
            this.State = original.State;
            this.Zip = original.Zip;
            this.PhoneNumber = original.PhoneNumber;
            this.Version = original.Version;
            this.VersionId = original.VersionId;

            // With CopyChildren, the aquarium and the animals are replaced by fresh clones.
            // Otherwise the animals stay as they are, only the aquarium's Id is taken, and both
            // that aquarium and this zoo are marked as not fully loaded.
            if (CopyChildren)
            {
                // Make clean copies of all the objects
                this.OnSiteAquarium = original.OnSiteAquarium.Clone() as Aquarium;
                ObservableCollection<Animal> animals = new ObservableCollection<Animal>();
                foreach (Animal item in original.Animals) { animals.Add(item.Clone() as Animal); }
                this.Animals = animals;
            }
            else
            {
                // just copy the ids and set IsFullyLoaded to false
                // this Zoo
                this.OnSiteAquarium.Id = original.OnSiteAquarium.Id;
                this.OnSiteAquarium.IsFullyLoaded = false;

                // set this Zoo status
                this.IsFullyLoaded = false;
            }

            // restore the change tracking
            original.Changes = changes;
        }
        /// <summary>
        /// The animals replace the existing ones. A target holding two animals and a source
        /// holding three therefore ends with three. Each addition is logged through AnimalsChanged,
        /// and each differing scalar through its setter.
        /// </summary>
        public void CopyToInstance(Zoo source)
        {
            this.OnSiteAquarium = source.OnSiteAquarium.Clone() as Aquarium;
            this.Animals.Clear();
            foreach (Animal item in source.Animals) { this.Animals.Add(item.Clone() as Animal); }
            this.AddressLine1 = source.AddressLine1;
            this.AddressLine2 = source.AddressLine2;
            this.City = source.City;
            this.State = source.State;
            this.Zip = source.Zip;
            this.PhoneNumber = source.PhoneNumber;
            this.Version = source.Version;
            this.VersionId = source.VersionId;
        }
        public override bool IsEqual(ZooBase Model)
        {
            Zoo test = Model as Zoo;
            // Null, or a model that is not a Zoo, is never equal.
            if (test == null) { return false; }

            // equality check from base object
            if (!base.IsEqual(test)) { return false; }
            if (this.AddressLine1 != test.AddressLine1 || this.AddressLine2 != test.AddressLine2 || this.City != test.City
                || this.State != test.State || this.Zip != test.Zip || this.PhoneNumber != test.PhoneNumber) { return false; }

            // equality from child objects
            if (!this.OnSiteAquarium.IsEqual(test.OnSiteAquarium)) { return false; }

            // Animals are matched by position: first the counts, then the Ids in order, then each
            // pair's own IsEqual. Two zoos holding the same animals in a different order are
            // therefore not equal.
            if (this.Animals.Count() != test.Animals.Count()) { return false; }
            for (int i = 0; i < this.Animals.Count(); i++) { if (this.Animals[i].Id != test.Animals[i].Id) { return false; } }
            for (int i = 0; i < this.Animals.Count(); i++) { if (!this.Animals[i].IsEqual(test.Animals[i])) { return false; } }

            return true;
        }
        public override void Compare(ZooBase Original, bool IncludeChildren = true)
        {
            // Brings this instance into line with original. Scalars are assigned through the
            // setters, so each differing value is logged. A null original or a model that is not a
            // Zoo returns without any change.
            Zoo original = Original as Zoo;
            if (original == null) { return; }

            // call our base object methods
            base.Compare(original, IncludeChildren);

            // compare this Zoo
            this.AddressLine1 = original.AddressLine1;
            this.AddressLine2 = original.AddressLine2;
            this.City = original.City;
            this.State = original.State;
            this.Zip = original.Zip;
            this.PhoneNumber = original.PhoneNumber;
            this.Version = original.Version;
            this.VersionId = original.VersionId;

            // Without IncludeChildren, only the scalar fields are brought into line.
            if (!IncludeChildren) { return; }

            this.OnSiteAquarium.Compare(original.OnSiteAquarium, IncludeChildren);
            // onsiteaquarium is a one to one relationship which has been handled above

            // animals is a full collection compare
            for (int i = 0; i < System.Math.Max(this.Animals.Count(), original.Animals.Count()); i++)
            {
                // Pairs at the same index are compared recursively. Extra originals are cloned and
                // appended. Extra local animals are removed, and i steps back because RemoveAt
                // shifts the rest down and shrinks the bound. With three local animals and one
                // original: i=0 compares, i=1 removes and i returns to 0, i=1 removes again, and
                // the bound Max(1,1)=1 ends the loop.
                if (i < this.Animals.Count() && i < original.Animals.Count()) { this.Animals[i].Compare(original.Animals[i], true); }
                else if (i >= this.Animals.Count()) { this.Animals.Add(original.Animals[i].Clone() as Animal); }
                else if (i >= original.Animals.Count()) { this.Animals.RemoveAt(i); i--; }
            }
        }

        private void AnimalsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // While Change.TrackingOff is set, collection edits are not logged.
            if (Change.TrackingOff) return;

            // Replace and Reset are not logged. An Add logs the number added as new and "0" as
            // old, a Remove logs the reverse, and a Move of one item logs "1" for both.
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Move)
            {
                AddChange(nameof(Animals), e.NewItems?.Count.ToString() ?? "0", e.OldItems?.Count.ToString() ?? "0");
            }
        }

        /// <summary>
        /// Writes the backing fields directly, so values filled from stored columns are neither
        /// logged nor announced. A missing key leaves that field as it was. Each value is assigned
        /// through dynamic, so its run-time type must convert to the field's type.
        /// </summary>
        internal void PrivateFill(Dictionary<string, object> items)
        {
            // pass in the dictionary of columns and values to the base
            // the base will fill it's own properties first,
            // remove the handled fields and return
            base.PrivateFill(items);

            // fill this model's fields
            if (items.TryGetValue("OnSiteAquarium", out dynamic onsiteaquarium)) { this._onSiteAquarium = onsiteaquarium; }
            if (items.TryGetValue("AddressLine1", out dynamic addressline1)) { this._addressLine1 = addressline1; }
            if (items.TryGetValue("AddressLine2", out dynamic addressline2)) { this._addressLine2 = addressline2; }
            if (items.TryGetValue("City", out dynamic city)) { this._city = city; }
            if (items.TryGetValue("State", out dynamic state)) { this._state = state; }
            if (items.TryGetValue("Zip", out dynamic zip)) { this._zip = zip; }
            if (items.TryGetValue("PhoneNumber", out dynamic phonenumber)) { this._phoneNumber = phonenumber; }
            if (items.TryGetValue("Version", out dynamic version)) { this._version = version; }
            if (items.TryGetValue("VersionId", out dynamic versionid)) { this._versionId = versionid; }
        }

        public override ZooBase Clone()
        {
            // Builds an empty Zoo, whose constructor hooks the animal handler, and lets
            // Clone(ZooBase) fill it.
            Zoo ret = new Zoo();
            this.Clone(ret);
            return ret;
        }
        public override void Clone(ZooBase zooBase)
        {
            // Scalars and the aquarium are written to the backing fields, so they are not logged.
            // The animals, however, go through ret.Animals, whose handler logs each addition.
            // Restoring the snapshot taken after base.Clone drops those entries.
            Zoo ret = zooBase as Zoo;

            // call the base objects clone
            base.Clone(ret);

            // save off the change tracking
            ObservableCollection<Change> changes = new ObservableCollection<Change>(ret.Changes.ToList());

            // copy the child data here
            ret._onSiteAquarium = this._onSiteAquarium?.Clone() as Aquarium;
            // Clones are appended, so any animals the target already holds stay alongside them.
            foreach (Animal item in this.Animals) { ret.Animals.Add(item.Clone() as Animal); }

            // copy this class' data
            ret._addressLine1 = this._addressLine1;
            ret._addressLine2 = this._addressLine2;
            ret._city = this._city;
            ret._state = this._state;
            ret._zip = this._zip;
            ret._phoneNumber = this._phoneNumber;
            ret._version = this._version;
            ret._versionId = this._versionId;

            // restore the change tracking
            ret.Changes = changes;
        }
    }
}
