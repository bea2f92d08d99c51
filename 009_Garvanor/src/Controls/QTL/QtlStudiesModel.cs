/*
 * Holds the data a QTL studies view binds to: the trait ontology, genotypes and studies keyed by
 * id, a study list, and the current map set and study selection. Each setter stores the value and
 * then raises PropertyChanged with that property's name, even when the value is unchanged.
 * UpdateSelection copies another instance's selection into this one and raises one notification
 * per selection property.
 */
using System.Collections.Generic;
using Qualara.Db;
using NorveRel.QtlModels;
using NorveRel.TO;
using System.ComponentModel;

namespace Garvanor.Controls.QTL {
    public class QtlStudiesModel : INotifyPropertyChanged {
        private ITraitOntologyModel traitOntologyModel;
        private IDictionary<NumId, GenotypeModel> genotypesById;
        private IDictionary<NumId, StudyModel> studiesById;
        private IList<StudyModel> studies;
        /// <summary>
        /// Matches the property name, so listeners can compare the event's property name against
        /// this constant instead of a literal.
        /// </summary>
        public const string SELECTED_MAP_SET_ID = "SelectedMapSetId";
        private NumId selectedMapSetId;
        public const string SELECTED_STUDY_DETAILS = "SelectedStudyDetails";
        /// <summary>
        /// Stores the reference it is given; only replacing the collection raises a notification,
        /// while adding or removing items does not.
        /// </summary>
        private ICollection<StudyModel> selectedStudyDetails;

        public ITraitOntologyModel TraitOntologyModel {
            get {
                return this.traitOntologyModel;
            }
            set {
                traitOntologyModel = value;
                OnPropertyChanged("TraitOntologyModel");
            }
        }
        public IDictionary<NumId, GenotypeModel> GenotypesById {
            get {
                return this.genotypesById;
            }
            set {
                genotypesById = value;
                OnPropertyChanged("GenotypesById");
            }
        }
        public IDictionary<NumId, StudyModel> StudiesById {
            get {
                return this.studiesById;
            }
            set {
                studiesById = value;
                OnPropertyChanged("StudiesById");
            }
        }
        public IList<StudyModel> Studies {
            get {
                return this.studies;
            }
            set {
                studies = value;
                OnPropertyChanged("Studies");
            }
        }
        public NumId SelectedMapSetId {
            get {
                return this.selectedMapSetId;
            }
            set {
                selectedMapSetId = value;
                OnPropertyChanged(SELECTED_MAP_SET_ID);
            }
        }
        
        public ICollection<StudyModel> SelectedStudyDetails {
            get {
                return this.selectedStudyDetails;
            }
            set {
                selectedStudyDetails = value;
                OnPropertyChanged(SELECTED_STUDY_DETAILS);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no subscribers this does nothing.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName) {
            // ReSharper disable once UseNullPropagation
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Writes the fields directly but raises the same events as the setters. Details are
        /// assigned and announced before the map set id, so a listener reacting to the first event
        /// still sees the old map set id. A null model throws NullReferenceException.
        /// </summary>
        public void UpdateSelection(QtlStudiesModel model) {
            this.selectedStudyDetails = model.SelectedStudyDetails;
            OnPropertyChanged(SELECTED_STUDY_DETAILS);
            this.selectedMapSetId = model.SelectedMapSetId;
            OnPropertyChanged(SELECTED_MAP_SET_ID);
        }

    }
}
