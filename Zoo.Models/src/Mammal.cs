/*
 * Represents a mammal as an Animal with an arm count, logging every change and announcing it to
 * the user interface through the base model. The Arms setter is the single public write path; it
 * records old and new values and raises a property-change event. The copy constructor, Copy and
 * Compare assign through it, so imported differences appear in the change log. PrivateFill and
 * Clone set the field directly, so loading stored values or cloning leaves no arm-count entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zoo.Models
{
    public class Mammal : Animal
    {
        #region Fields
        /// <summary>
        /// Defaults to 0 when no stored "Arms" value is loaded.
        /// </summary>
        private int _arms = 0;
        #endregion

        #region ctors
        public Mammal() : base()
        {
            // Marks the model type as "Mammal"; the Animal-based constructor does not set it here.
            _modelType = "Mammal";
        }

        ~Mammal()
        {

        }

        public Mammal(Animal original) : base(original)
        {

        }

        public Mammal(Mammal original) : base(original)
        {
            // Uses the setter, so copying a mammal with 2 arms logs a change from "0" to "2".
            Arms = original.Arms;
        }


        #endregion

        #region Properties
        public int Arms
        {
            get
            {
                return _arms;
            }
            set
            {
                // Only a real change is logged and announced; repeating the same value does
                // nothing.
                if (_arms != value)
                {
                    // Recorded before assignment so the previous count is still available as the
                    // old value.
                    AddChange(nameof(Arms), value.ToString(), _arms.ToString());
                    _arms = value;
                    RaisePropertyChanged(nameof(Arms));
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
            var original = originalBase as Mammal;

            // Returns immediately when asked to copy from itself or from a model that is not a Mammal.
            if (original == null || this == original)
                return;


            base.Copy(original, CopyChildren);

            // Takes a copy of the source's change list before Arms is assigned, then sets it back
            // on the source.
            var changes = new System.Collections.ObjectModel.ObservableCollection<Change>(original.Changes.ToList());
            Arms = original.Arms;
            original.Changes = changes;
        }

        public void CopyToInstance(Mammal source)
        {
            Arms = source.Arms;
        }

        public override bool IsEqual(ZooBase Model)
        {
            var model = Model as Mammal;
            if (model == null)
                return false;

            if (!base.IsEqual(model))
                return false;

            // Runs only after the base comparison passes; any difference in arm count makes the
            // models unequal.
            if (Arms != model.Arms)
                return false;

            return true;
        }
        #endregion

        #region Compare
        public override void Compare(ZooBase Original, bool IncludeChildren = true)
        {
            var original = Original as Mammal;
            if (original == null)
                return;

            base.Compare(original, IncludeChildren);

            // Through the setter, so a mismatch such as 4 here against 2 in the original logs "2"
            // over "4".
            Arms = original.Arms;
        }
        #endregion

        #region Fill
        internal void PrivateFill(Dictionary<string, Object> items)
        {
            base.PrivateFill(items);

            // A missing key keeps the current count; the dynamic value is converted to int at run
            // time, with no log entry or event.
            if (items.TryGetValue("Arms", out dynamic ArmsData))
                _arms = ArmsData;
        }
        #endregion

        #region Cloning Methods

        /// <summary>
        /// Creates and returns a new instance with a copy of values from this instance.
        /// </summary>
        /// <returns></returns>
        public override ZooBase Clone()
        {
            // The parameterless constructor sets the model type before values are copied in.
            var c = new Mammal();
            Clone(c);
            return c;
        }

        /// <summary>
        /// Copies values from this instance to c.
        /// </summary>
        public override void Clone(ZooBase mammalBase)
        {
            var c = mammalBase as Mammal;

            base.Clone(c);


            var changes = new System.Collections.ObjectModel.ObservableCollection<Change>(c.Changes.ToList());
            // Direct field write avoids logging; the target's change list is then replaced with
            // the snapshot taken just before.
            c._arms = _arms;
            c.Changes = changes;


        }

        #endregion
    }
}
