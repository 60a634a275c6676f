/*
 * Represents a fish as an Animal with a fin count, keeping the base model's change log and UI
 * notifications in step with that extra value. Public writes go through the Fins setter, which
 * records the old and new value before raising a property-change event. Copy, Compare and the copy
 * constructor also assign through the setter, so differences they bring in are logged. PrivateFill
 * and Clone write the field directly, so loading and cloning add no entries for fins.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zoo.Models
{
    public class Fish : Animal
    {
        #region Fields
        /// <summary>
        /// Starts at 0, so a new Fish, or one filled from values without a "Fins" entry, reports 0
        /// fins.
        /// </summary>
        private int _fins = 0;
        #endregion

        #region ctors
        /// <summary>
        /// Tags the model type as "Fish"; the Animal-based constructor leaves it to the base.
        /// </summary>
        public Fish() : base()
        {
            _modelType = "Fish";
        }

        ~Fish()
        {

        }

        public Fish(Animal original) : base(original)
        {

        }

        public Fish(Fish original) : base(original)
        {
            // Goes through the setter, so a nonzero count is logged: copying a fish with 4 fins
            // records a change from "0" to "4".
            Fins = original.Fins;
        }


        #endregion

        #region Properties

        public int Fins
        {
            get
            {
                return _fins;
            }
            set
            {
                // Assigning the current value is a no-op: nothing is logged and no event is
                // raised.
                if (_fins != value)
                {
                    // Logged before the field is overwritten, so the old value can still be read;
                    // the new value is passed first, then the old.
                    AddChange(nameof(Fins), value.ToString(), _fins.ToString());
                    _fins = value;
                    RaisePropertyChanged(nameof(Fins));
                }
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Copies from source
        /// To instance.
        /// </summary>
        /// <param name="originalBase"></param>
        /// <param name="CopyChildren"></param>
        public override void Copy(ZooBase originalBase, bool CopyChildren = true)
        {
            var original = originalBase as Fish;

            // Copying an instance onto itself, or from a model that is not a Fish, returns at once.
            if (original == null || this == original)
                return;

            base.Copy(original, CopyChildren);

            // Snapshots the source's change list before Fins is set, then assigns that snapshot
            // back to the source.
            var changes = new System.Collections.ObjectModel.ObservableCollection<Change>(original.Changes.ToList());
            Fins = original.Fins;
            original.Changes = changes;
        }

        public void CopyToInstance(Fish source)
        {
            Fins = source.Fins;
        }

        public override bool IsEqual(ZooBase Model)
        {
            var model = Model as Fish;
            if (model == null)
                return false;

            if (!base.IsEqual(model))
                return false;

            // Base fields are checked first; the fin counts must also match exactly.
            if (Fins != model.Fins)
                return false;

            return true;
        }
        #endregion

        #region Compare
        public override void Compare(ZooBase Original, bool IncludeChildren = true)
        {
            var original = Original as Fish;
            if (original == null)
                return;

            base.Compare(original, IncludeChildren);

            // Assigned through the setter, so 2 fins compared against an original with 3 logs "3"
            // over "2".
            Fins = original.Fins;
        }
        #endregion

        #region Fill
        internal void PrivateFill(Dictionary<string, Object> items)
        {
            base.PrivateFill(items);


            // Writes the field directly, so loading logs no change and raises no event; the stored
            // object is converted to int at run time.
            if (items.TryGetValue("Fins", out dynamic FinsData))
                _fins = FinsData;
        }
        #endregion

        #region Cloning Methods

        /// <summary>
        /// Creates and returns a new instance with a copy of values from this instance.
        /// </summary>
        /// <returns></returns>
        public override ZooBase Clone()
        {
            var c = new Fish();
            Clone(c);
            return c;
        }

        /// <summary>
        /// Copies values from this instance to c.
        /// </summary>
        public override void Clone(ZooBase fishBase)
        {
            var c = fishBase as Fish;

            base.Clone(c);

            var changes = new System.Collections.ObjectModel.ObservableCollection<Change>(c.Changes.ToList());
            // Sets the field directly, skipping the setter, then replaces the target's change list
            // with the snapshot taken before.
            c._fins = _fins;
            c.Changes = changes;
        }

        #endregion


    }

}
