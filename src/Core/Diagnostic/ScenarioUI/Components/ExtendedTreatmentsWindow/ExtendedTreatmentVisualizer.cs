/*
 * Shows one treatment with three dropdowns, for release form, taking method and dosage, and
 * converts the chosen names back into hashes on a cloned model. Init clones the model and fills
 * each dropdown from the source loader lists, putting the model's own value first and, outside
 * learning mode, adding alternatives. Forms and methods offer every other loaded entry, sorted by
 * name, with the entry flagged IsDefault preselected when present. Dosages offer only the model's
 * distractor dosages and start at the first entry. GetAnswer looks up each selected name to get
 * its hash, writes the hashes into the clone and returns it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Books;
using Core.Books.V2;
using Core.Books.V2.Source;
using Core.Common;
using ModestTree;
using UnityEngine;
using TMPro;

namespace Core.Diagnostic.ScenarioUI.Components.ExtendedTreatmentsWindow
{
    public class ExtendedTreatmentVisualizer : MonoBehaviour
    {
        [SerializeField] private TMP_Text titleText;
        [SerializeField] private TMP_Dropdown formsDropDown;
        [SerializeField] private TMP_Dropdown methodsDropDown;
        [SerializeField] private TMP_Dropdown dosagesDropDown;

        private DbRef _dbRef;
        private ExtendedTreatmentModel _model;
        private bool _isLearningMode;
        
        public void Init(DbRef dbRef, ExtendedTreatmentModel model, bool isLearning)
        {
            _dbRef = dbRef;
            _model = model.Clone();
            _isLearningMode = isLearning;

            SetupUI();
        }

        /// <summary>
        /// Null before Init; the window uses this to match visualizers to models.
        /// </summary>
        public string GetModelID()
        {
            return _model?.ID;
        }
        
        private void SetupUI()
        {
            titleText.text = _model.Name;
            
            AddReleaseForms();
            AddTakingMethods();
            AddDosages();
        }

        /// <summary>
        /// Example: if the correct form is "Tablet" and the other forms are "Syrup" and "Capsule",
        /// the list outside learning mode becomes Capsule, Syrup, Tablet after sorting.
        /// </summary>
        private void AddReleaseForms()
        {
            var formsNames = new List<string>();

            if (_model.ReleaseFormID.IsCorrect())
            {
                var releaseFormCorrect = _dbRef.SourceLoader.ReleaseFormList.FirstOrDefault(r => r.Hash == _model.ReleaseFormID);
                
                // An ID with no matching form adds nothing, so in learning mode the dropdown can
                // end up empty.
                if (releaseFormCorrect != null)
                    formsNames.Add(releaseFormCorrect.Name);
            }
            
            if(!_isLearningMode)
                formsNames.AddRange(_dbRef.SourceLoader.ReleaseFormList.Where(r => r.Hash != _model.ReleaseFormID).Select(r => r.Name));
            
            formsDropDown.options.Clear();
            
            // Distinct drops forms sharing a name, so one option can stand for several loaded
            // entries; Sort orders by name, so the correct answer has no fixed position.
            formsNames = formsNames.Distinct().ToList();
            formsNames.Sort();
            
            formsDropDown.AddOptions(formsNames);

            // The preselection comes from the IsDefault flag in the loaded list, not from the
            // model, so the correct form is preselected only if it is the default; with no
            // default, or a default whose name is not an option, index 0 is used.
            var defaultSelectedForm = _dbRef.SourceLoader.ReleaseFormList.FirstOrDefault(x => x.IsDefault);

            var dropDownOption = formsDropDown.options.FirstOrDefault(x => defaultSelectedForm?.Name == x.text);
            
            
            if (dropDownOption != null)
            {
                var index = formsDropDown.options.IndexOf(dropDownOption);
                if (index < 0)
                    index = 0;
                formsDropDown.SetValueWithoutNotify(index);
            }
            else
            {
                formsDropDown.SetValueWithoutNotify(0);
            }
        }

        /// <summary>
        /// Mirrors AddReleaseForms for taking methods, with the same sorting and IsDefault
        /// preselection.
        /// </summary>
        private void AddTakingMethods()
        {
            var methodsNames = new List<string>();

            if (_model.TakingMethodID.IsCorrect())
            {
                var takingMehodCorrect = _dbRef.SourceLoader.TakingMethodList.FirstOrDefault(r => r.Hash == _model.TakingMethodID);
                
                if (takingMehodCorrect != null)
                    methodsNames.Add(takingMehodCorrect.Name);
            }

            if (!_isLearningMode)
                methodsNames.AddRange(_dbRef.SourceLoader.TakingMethodList.Where(r => r.Hash != _model.TakingMethodID).Select(r => r.Name));
                
            methodsDropDown.options.Clear();
            
            methodsNames = methodsNames.Distinct().ToList();
            methodsNames.Sort();
            
            methodsDropDown.AddOptions(methodsNames);
            
            var defaultSelectedForm = _dbRef.SourceLoader.TakingMethodList.FirstOrDefault(x => x.IsDefault);

            var dropDownOption = methodsDropDown.options.FirstOrDefault(x => defaultSelectedForm?.Name == x.text);
            
            
            if (dropDownOption != null)
            {
                var index = methodsDropDown.options.IndexOf(dropDownOption);
                if (index < 0)
                    index = 0;
                methodsDropDown.SetValueWithoutNotify(index);
            }
            else
            {
                methodsDropDown.SetValueWithoutNotify(0);
            }
        }

        /// <summary>
        /// Unlike forms and methods, alternatives here come only from the model's
        /// DistructorsDosagesIDs, and the list goes through Shuffle instead of being sorted.
        /// </summary>
        private void AddDosages()
        {
            var dosageNames = new List<string>();
            
            if (_model.DosageID.IsCorrect())
            {
                var dosageCorrect =_dbRef.SourceLoader.DosageList.FirstOrDefault(r => r.Hash == _model.DosageID);
                
                if (dosageCorrect != null)
                    dosageNames.Add(dosageCorrect.Name);
            }
            
            if(!_isLearningMode)
                dosageNames.AddRange(_dbRef.SourceLoader.DosageList.Where(r => _model.DistructorsDosagesIDs.Contains(r.Hash)).Select(r => r.Name));
            
            dosageNames = dosageNames.Distinct().Shuffle().ToList();
            
            dosagesDropDown.options.Clear();
            dosagesDropDown.AddOptions(dosageNames);
            
            // No default flag is consulted; the first entry is selected.
            dosagesDropDown.SetValueWithoutNotify(0);
        }

        /// <summary>
        /// Returns the same cloned instance on every call, updated with the current dropdown
        /// choices.
        /// </summary>
        public ExtendedTreatmentModel GetAnswer()
        {
            InitModelChanges();

            return _model;
        }

        /// <summary>
        /// Each step runs only when its dropdown has options, so an empty dropdown keeps the ID
        /// that came with the model.
        /// </summary>
        private void InitModelChanges()
        {
			InitReleaseForm();
			InitTakingMethod();
			InitDosage();
        }

        private void InitReleaseForm()
        {
            if (formsDropDown.options.Any())
            {
                // Options hold names only, so the hash is found again by name: the first loaded
                // entry with that name wins, and First throws if none matches.
                var formText = formsDropDown.options[formsDropDown.value].text;
                var finalFormID = _dbRef.SourceLoader.ReleaseFormList.First(x => x.Name == formText).Hash;
                _model.ReleaseFormID = finalFormID;
            }
        }
        
        private void InitTakingMethod()
        {
            if (methodsDropDown.options.Any())
            {
                var methodText = methodsDropDown.options[methodsDropDown.value].text;
                
                var finalMethodID = _dbRef.SourceLoader.TakingMethodList.First(x => x.Name == methodText).Hash;
                _model.TakingMethodID = finalMethodID;
            }
        }
        
        private void InitDosage()
        {
            if (dosagesDropDown.options.Any())
            {
                var dosageText = dosagesDropDown.options[dosagesDropDown.value].text;
                var finalDosageID = _dbRef.SourceLoader.DosageList.First(x => x.Name == dosageText).Hash;
                _model.DosageID = finalDosageID;
            }
        }
    }
}
