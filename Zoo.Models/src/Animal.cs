namespace Zoo.Models
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Linq;
    using System.Text.Json.Serialization;
    using global::Zoo.Models.Interfaces;

    /// <summary>
    /// (Animal) Class This is the base for being able to use mammals and fish. 
    /// </summary>
	public class Animal : ZooBase, IVersion, IDerived
    {
        private int _legs = 0;
        protected string _modelType = string.Empty;
        private int _version = 0;
        private Guid _versionId = Guid.Empty;

        public Animal()
        {
            this._modelType = "Animal";
        }

        /// <summary> 
        /// Class destructor for Animal 
        /// </summary>
        ~Animal() { }

        
        /// <summary>
        /// Constructor, passes the ZooBase which is arguably the most important object
        /// </summary>
        /// <param name="original">ZooBase to be copied to the new instance we are building</param>
        public Animal(ZooBase original) : base(original)
        {
        }

        /// <summary>
        /// Constructor, calls ZooBase.Copy to copy the parentage, thenb copies the child properties
        /// between the new instance and the original
        /// </summary> 
        public Animal(Animal original) : base(original)
        {
            Legs = original.Legs;
            ModelType = original.ModelType;
            Version = original.Version;
            VersionId = original.VersionId;
        }

        #region Properties

        public int Legs
        {
            get { return _legs; }
            set
            {
                if (_legs != value)
                {
                    AddChange(nameof(Legs), value.ToString(),_legs.ToString());
                    this._legs = value;
                    RaisePropertyChanged(nameof(Legs));
                }
            }
        }

        public string ModelType
        {
            get
            {
                if (this._modelType == null)
                    this._modelType = string.Empty;
                return this._modelType;
            }
            set
            {
                if (this._modelType != value)
                {
                    AddChange(nameof(ModelType), value, this._modelType);
                    this._modelType = value;
                    RaisePropertyChanged(nameof(ModelType));
                }
            }
        }

        public int Version
        {
            get { return _version; }
            set
            {
                if (_version != value)
                {
                    AddChange(nameof(Version), value.ToString(), _version.ToString());
                    this._version = value;
                    RaisePropertyChanged(nameof(Version));
                }
            }
        }

        public Guid VersionId
        {
            get { return _versionId; }
            set
            {
                if (_versionId != value)
                {
					AddChange(nameof(VersionId), value.ToString(), _versionId.ToString());
                    this._versionId = value;
                    RaisePropertyChanged(nameof(VersionId));
                }
            }
        }

		#endregion

		#region Methods

		public override void Copy(ZooBase originalBase, bool CopyChildren = true)
        {
            var original = originalBase as Animal;
            if (original == null || this == original)
                return;

			base.Copy(original, CopyChildren);

			ObservableCollection<Change> KeepChanges = new ObservableCollection<Change>(original.Changes.ToList());

			this.Legs = original.Legs;
            this.ModelType = original.ModelType;
            this.Version = original.Version;
            this.VersionId = original.VersionId;

			original.Changes = KeepChanges;
		}

		/// <summary>
		/// Accepts instance of <see cref="Animal"/> to copy properties from. Used to
		/// help simplify the process for copy the data from the database of the child class <see cref="Fish"/> 
		/// and a <see cref="Mammal"/> AKA derived classes of Animal.
		/// </summary>
		/// <param name="source"> This is the child instance that has new data to use for refreshing the Child properties
		/// of this <see cref="Animal"/> instance.</param>
		public void CopyToInstance(Animal source)
		{
			this.Legs = source.Legs;
			this.ModelType = source.ModelType;
			this.Version = source.Version;
			this.VersionId = source.VersionId;
		}

		public override bool IsEqual(ZooBase Model)
		{
			var chkModel = Model as Animal;
			if (chkModel == null)
			{
				return false;
			}

			if (!base.IsEqual(chkModel))
			{
				return false;
			}
			if (!this.Legs.Equals(chkModel.Legs))
			{
				return false;
			}
			if (this.ModelType != chkModel.ModelType)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// This performs steps unique to <see cref="Animal"/>, as in grabbing its version of the
		/// parent object and replacing (or adding) those existing changes with the given version.
		/// </summary>
		/// <param name="Original"></param>
		public override void Compare(ZooBase Original, bool IncludeChildren = true)
		{
			var OldAnimal = Original as Animal;
			if (OldAnimal == null)
			{
				return;
			}

			// Tell the parent object to compare the all Changes so far, caputre Changes and clear applicable Changes
			base.Compare(OldAnimal, IncludeChildren);

            this.Legs = OldAnimal.Legs;
            this.ModelType = OldAnimal.ModelType;
            this.Version = OldAnimal.Version;
            this.VersionId = OldAnimal.VersionId;
		}

		#endregion

		#region  private data sync methods

		internal void PrivateFill(Dictionary<string, object> items)
        {
            // Get the base component properties
            base.PrivateFill(items);

            // Get the Derived class properties
            if (items.TryGetValue(nameof(Legs), out var _Legs))
                this._legs = (dynamic)_Legs;
            if (items.TryGetValue(nameof(ModelType), out var _ModelType))
                this._modelType = (dynamic)_ModelType;
            if (items.TryGetValue(nameof(Version), out var _Version))
				this._version = (dynamic)_Version;
			if (items.TryGetValue(nameof(VersionId), out var _VersionId))
				this._versionId = (dynamic)_VersionId;
		}
		#endregion


		#region ICloneable methods

		public override ZooBase Clone()
        {
            var result = new Animal();
            Clone(result);

            return result;
        }
        
        /// <summary>
        /// Part of the cloning structure
        /// </summary>
       
        public override void Clone(ZooBase animalBase)
        {
            Animal result = animalBase as Animal;

            // Clone the ZooBase BaseObjects
            base.Clone(result);

            // Keep the changes the new instance holds so far
            System.Collections.ObjectModel.ObservableCollection<global::Zoo.Models.Change> StoredChanges = new ObservableCollection<Change>(result.Changes.ToList());

            // Switch to the new instance
            result._legs = this._legs;
            result._modelType = this._modelType;
            result._version = this.Version;
            result._versionId = this.VersionId;

            result.Changes = StoredChanges;
        }

		#endregion
	}
}
