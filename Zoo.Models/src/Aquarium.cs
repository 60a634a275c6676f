/*
 * Aquarium is a change-tracked model that holds address, phone and version fields plus an
 * observable list of Fish. Every public setter that changes a value first hands the property name,
 * new value and old value to AddChange, then raises a property-changed notification. Edits to the
 * Fish list itself go through FishChanged, which stays attached to whichever collection the field
 * holds. Copy, CopyToInstance and Compare assign through these setters, so their differences are
 * recorded. Clone and PrivateFill write the fields directly, so they record nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Zoo.Models.Interfaces;

namespace Zoo.Models
{
    /// <summary>
    /// This is a generated class.
    /// </summary>
	public class Aquarium : ZooBase, IAddress ,IVersion 
	{
		/// <summary>
		/// The field initializer is the starting collection, but only the parameterless and ZooBase
		/// constructors attach FishChanged to it.
		/// </summary>
		private ObservableCollection<Fish> _fish = new ObservableCollection<Fish>();
		private string _addressLine1 = string.Empty;
		private string _addressLine2 = string.Empty;
		private string _city = string.Empty;
		private string _state = string.Empty;
		private string _zip = string.Empty;
		private string _phoneNumber = string.Empty;
		private int _version = 0;
		private Guid _versionId = Guid.Empty;

		public Aquarium()
		{
			_fish.CollectionChanged += FishChanged;
		}
		/// <summary>
		/// Destructor.
		/// </summary>
		~Aquarium()
		{
			if (_fish != null) _fish.CollectionChanged -= FishChanged;
		}
        /// <summary>
        /// The base copy constructor fills the ZooBase part, and the starting Fish collection is
        /// then wired for change tracking.
        /// </summary>
        public Aquarium(ZooBase original):base(original)
        {
			_fish.CollectionChanged += FishChanged;
		}
        public Aquarium(Aquarium original):base(original)
        {
			// Each fish is cloned, so the new aquarium owns its own Fish objects. Assigning the
			// new collection through the setter moves the FishChanged subscription onto it.
			ObservableCollection<Fish> Fish = new ObservableCollection<Fish>();
			foreach (Fish item in original.Fish)
			{
				Fish.Add(item.Clone() as Fish);
			}
			this.Fish = Fish;
			// These assignments use the setters, so each value that differs from the default is
			// passed to AddChange.
			AddressLine1 = original.AddressLine1;
			AddressLine2 = original.AddressLine2;
			City = original.City;
			State = original.State;
			Zip = original.Zip;
			PhoneNumber = original.PhoneNumber;
			Version = original.Version;
			VersionId = original.VersionId;
        }
		public ObservableCollection<Fish> Fish
		{ 
			get 
			{ 
				// A null field, for example after the setter is given null, is replaced lazily and
				// re-wired so later edits are still tracked.
				if (_fish == null) 
				{
					_fish = new ObservableCollection<Fish>();
					_fish.CollectionChanged += FishChanged;
				}
				return _fish; 
			} 
			set 
			{ 
				if (_fish != value) 
				{ 
					// The handler is detached from the outgoing collection so that edits to it no
					// longer affect this aquarium.
					if (_fish != null) _fish.CollectionChanged -= FishChanged;
					// Collection counts stand in for values. Replacing a 3-item list with a 5-item
					// list passes "5" and "3", and a null list counts as "0".
					AddChange("Fish", value?.Count.ToString() ?? "0", _fish?.Count.ToString() ?? "0");
					_fish = value;
					if (_fish != null) _fish.CollectionChanged += FishChanged;
					RaisePropertyChanged("Fish"); 
				}
			} 
		}


		public string AddressLine1
		{ 
			get 
			{ 
				// A null backing value reads as an empty string. Setting null still records null
				// as the new value, because the setter compares with the raw field.
				if (_addressLine1 == null) _addressLine1 = String.Empty;
				return _addressLine1; 
			} 
			set 
			{ 
				if (_addressLine1 != value) 
				{ 
					AddChange("AddressLine1", value, _addressLine1);
					_addressLine1 = value; 
					RaisePropertyChanged("AddressLine1"); 
				}
			} 
		}


		public string AddressLine2
		{ 
			get 
			{ 
				if (_addressLine2 == null) _addressLine2 = String.Empty;
				return _addressLine2; 
			} 
			set 
			{ 
				if (_addressLine2 != value) 
				{ 
					AddChange("AddressLine2", value, _addressLine2);
					_addressLine2 = value; 
					RaisePropertyChanged("AddressLine2"); 
				}
			} 
		}


		public string City
		{ 
			get 
			{ 
				if (_city == null) _city = String.Empty;
				return _city; 
			} 
			set 
			{ 
				if (_city != value) 
				{ 
					AddChange("City", value, _city);
					_city = value; 
					RaisePropertyChanged("City"); 
				}
			} 
		}


		public string State
		{ 
			get 
			{ 
				if (_state == null) _state = String.Empty;
				return _state; 
			} 
			set 
			{ 
				if (_state != value) 
				{ 
					AddChange("State", value, _state);
					_state = value; 
					RaisePropertyChanged("State"); 
				}
			} 
		}


		public string Zip
		{ 
			get 
			{ 
				if (_zip == null) _zip = String.Empty;
				return _zip; 
			} 
			set 
			{ 
				if (_zip != value) 
				{ 
					AddChange("Zip", value, _zip);
					_zip = value; 
					RaisePropertyChanged("Zip"); 
				}
			} 
		}


		public string PhoneNumber
		{ 
			get 
			{ 
				if (_phoneNumber == null) _phoneNumber = String.Empty;
				return _phoneNumber; 
			} 
			set 
			{ 
				if (_phoneNumber != value) 
				{ 
					AddChange("PhoneNumber", value, _phoneNumber);
					_phoneNumber = value; 
					RaisePropertyChanged("PhoneNumber"); 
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
					AddChange("Version", value.ToString(), _version.ToString());
					_version = value; 
					RaisePropertyChanged("Version"); 
				}
			} 
		}


		public Guid VersionId
		{ 
			get 
			{ 
				return _versionId; 
			} 
			set 
			{ 
				if (_versionId != value) 
				{ 
					AddChange("VersionId", value.ToString(), _versionId.ToString());
					_versionId = value; 
					RaisePropertyChanged("VersionId"); 
				}
			} 
		}


		/// <summary>
        /// Copy a model.  
        /// </summary>
        /// <param name="originalBase">Model to copy.</param>
        /// <param name="CopyChildren">Copy children models.</param>
        public override void Copy(ZooBase originalBase, bool CopyChildren = true)
        {
			// Anything that is not an Aquarium, and copying onto itself, leave the object
			// unchanged.
			Aquarium original = originalBase as Aquarium;
			if (original == null || this == original) return;
			base.Copy(original, CopyChildren);
			// The source's change list is saved here and put back at the end, so the source's
			// Changes property is re-assigned to the same entries.
			ObservableCollection<Change> Changes = new ObservableCollection<Change>(original.Changes.ToList());
			AddressLine1 = original.AddressLine1;
			AddressLine2 = original.AddressLine2;
			City = original.City;
			State = original.State;
			Zip = original.Zip;
			PhoneNumber = original.PhoneNumber;
			Version = original.Version;
			VersionId = original.VersionId;
			if (CopyChildren)
			{
				ObservableCollection<Fish> Fish = new ObservableCollection<Fish>();
				foreach (Fish item in original.Fish)
				{
					Fish.Add(item.Clone() as Fish);
				}
				this.Fish = Fish;
			}
			else
			{
				// Without children the Fish list is left as it was, and the object is flagged as
				// not fully loaded.
				IsFullyLoaded = false;
			}
			original.Changes = Changes;
		}

		public void CopyToInstance(Aquarium source)
		{
			// The existing collection is cleared in place, so it keeps its FishChanged
			// subscription. Clear raises a Reset, which FishChanged ignores, while each Add that
			// follows is recorded.
			this.Fish.Clear();
			foreach (Fish item in source.Fish)
			{
				this.Fish.Add(item.Clone() as Fish);
			}
			AddressLine1 = source.AddressLine1;
			AddressLine2 = source.AddressLine2;
			City = source.City;
			State = source.State;
			Zip = source.Zip;
			PhoneNumber = source.PhoneNumber;
			Version = source.Version;
			VersionId = source.VersionId;
		}



		/// <summary>
        /// This method is used to determine if 
        /// local version is equal to the version
		/// passed in.
        /// </summary>
        /// <param name="Model">Base model to compare.</param>
        /// <returns>Returns true if the values are the same, else returns false.</returns>
		public override bool IsEqual(ZooBase Model)
        {
			Aquarium original = Model as Aquarium;
			if (original == null) 
			{ 
				return false; 
			}
			if (!base.IsEqual(original)) 
			{ 
				return false; 
			}
			// Version and VersionId are not part of this comparison.
			if (AddressLine1 != original.AddressLine1 || AddressLine2 != original.AddressLine2 || City != original.City
				|| State != original.State || Zip != original.Zip || PhoneNumber != original.PhoneNumber)
			{
				return false;
			}
			// Lists of different lengths are unequal. Positions are then matched by Id before any
			// fish's full IsEqual runs, so order matters: the same fish in another order compares
			// unequal.
			if (Fish?.Count() != original.Fish?.Count()) 
			{ 
				return false; 
			}
			for (int x = 0; x < Fish?.Count(); x++)
			{
				if (Fish[x].Id != original.Fish[x].Id)
				{ 
					return false; 
				}
			}
			for (int x = 0; x < Fish?.Count(); x++)
			{
				if (!Fish[x].IsEqual(original.Fish[x])) return false; 
			};
			return true;
        }


		/// <summary>
        /// Compare this Aquarium object to the passed in object.  
        /// If any changes are found between the two then
        /// the appropriate properties are updated.  This is 
        /// useful for stateless calls where the local object 
        /// and the state stored on the server are disparate.
        /// </summary>
        /// <param name="Original">Aquarium object to compare.</param>
        /// <param name="IncludeChildren">Compare child objects.</param>
        public override void Compare(ZooBase Original, bool IncludeChildren = true)
        {
			Aquarium original = Original as Aquarium;
			if (original == null) return;
			base.Compare(original, IncludeChildren);
			AddressLine1 = original.AddressLine1;
			AddressLine2 = original.AddressLine2;
			City = original.City;
			State = original.State;
			Zip = original.Zip;
			PhoneNumber = original.PhoneNumber;
			Version = original.Version;
			VersionId = original.VersionId;
			// With IncludeChildren false, only the scalar fields are synchronised.
			if (!IncludeChildren) return;
			// Lists are aligned by position. Shared positions are compared recursively, extra
			// source items are cloned and appended, and extra local items are removed. For
			// example, with 4 local fish and 2 in the source, index 2 is removed twice, because
			// the step back and the shrinking bound revisit it.
			for (int index = 0; index < Math.Max(Fish?.Count() ?? 0, original.Fish?.Count() ?? 0); index++)
			{
				if (index < Fish?.Count() && index < original.Fish?.Count())
				{
					Fish[index].Compare(original.Fish[index]);
				}
				else if (index >= Fish?.Count())
				{
					Fish.Add(original.Fish[index].Clone() as Fish);
				}
				else if (index >= original.Fish?.Count())
				{
					Fish.RemoveAt(index);
					// Stepping back keeps the loop on the same position, which now holds the next
					// item after the removal.
					index--;
				}
			};
		}



		/// <summary>
		/// Collection changed event handler.
		/// </summary>
		private void FishChanged(object sender, NotifyCollectionChangedEventArgs e)
		{	
			// While tracking is off globally, list edits are not recorded.
			if (Change.TrackingOff) return;
			// Only Add, Remove and Move are recorded, and the counts of new and old items are
			// passed. One Add passes "1" and "0", and a Move passes "1" and "1". Replace and Reset
			// produce no change entry.
			if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Remove
				|| e.Action == NotifyCollectionChangedAction.Move)
			{
				AddChange("Fish", e.NewItems?.Count.ToString() ?? "0", e.OldItems?.Count.ToString() ?? "0");
			}
		} 


		internal void PrivateFill(Dictionary<string, object> items)
		{
			base.PrivateFill(items);
			// Each key is optional, and a missing key leaves its field as it was. The values go
			// through dynamic conversion, so a value of the wrong runtime type throws at this
			// assignment. Fields are written directly, with no change entry and no notification.
			if (items.TryGetValue("AddressLine1", out dynamic AddressLine1))
				this._addressLine1 = AddressLine1;
			if (items.TryGetValue("AddressLine2", out dynamic AddressLine2))
				this._addressLine2 = AddressLine2;
			if (items.TryGetValue("City", out dynamic City))
				this._city = City;
			if (items.TryGetValue("State", out dynamic State))
				this._state = State;
			if (items.TryGetValue("Zip", out dynamic Zip))
				this._zip = Zip;
			if (items.TryGetValue("PhoneNumber", out dynamic PhoneNumber))
				this._phoneNumber = PhoneNumber;
			if (items.TryGetValue("Version", out dynamic Version))
				this._version = Version;
			if (items.TryGetValue("VersionId", out dynamic VersionId))
				this._versionId = VersionId;
		}



        /// <summary>
        /// Clone this object
        /// </summary>
        /// <returns>Base model copy.</returns>
        public override ZooBase Clone()
        {
            // The clone is filled by the overload below, starting from a fresh instance with an
            // empty, subscribed Fish list.
            Aquarium aquarium = new Aquarium();
            Clone(aquarium);
            return aquarium;
        }

        /// <summary>
        /// Makes a deep copy of an object to the supplied object.
        /// </summary>
        public override void Clone(ZooBase aquariumBase)
        {
			Aquarium aquarium = aquariumBase as Aquarium;
			base.Clone(aquarium);
			// The target's change list is captured before the Fish items are added. Restoring it
			// at the end discards the change entries those Adds produced in the clone.
			ObservableCollection<Change> Changes = new ObservableCollection<Change>(aquarium.Changes.ToList());

			foreach (Fish item in this.Fish)
			{
				// Fish are appended to whatever the target already holds, so a target that already
				// has fish ends up with both sets.
				aquarium.Fish.Add(item.Clone() as Fish);
			}
			// Backing fields are copied directly, so the setters' change tracking and
			// notifications are skipped.
			aquarium._addressLine1 = _addressLine1;
			aquarium._addressLine2 = _addressLine2;
			aquarium._city = _city;
			aquarium._state = _state;
			aquarium._zip = _zip;
			aquarium._phoneNumber = _phoneNumber;
			aquarium._version = _version;
			aquarium._versionId = _versionId;
			aquarium.Changes = Changes;
		}
	}
}
