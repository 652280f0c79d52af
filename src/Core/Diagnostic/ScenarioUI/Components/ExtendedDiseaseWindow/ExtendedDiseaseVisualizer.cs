/*
 * Shows one disease as a title plus a dropdown of description names and turns the user's choice
 * into an answer. Init clones the given model and fills the dropdown with the reference
 * description and, outside learning mode, the model's distractor descriptions. It tracks the
 * chosen description hash as the selection changes. GetAnswer writes that hash and its name into
 * the clone and returns the clone, leaving the caller's model untouched.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Books.V2;
using Core.Common;
using ModestTree;
using TMPro;
using UnityEngine;

namespace Core.Diagnostic.ScenarioUI.Components.ExtendedDiseaseWindow
{
    public class ExtendedDiseaseVisualizer : MonoBehaviour
    {
        [SerializeField] private TMP_Text titleText;
        [SerializeField] private TMP_Dropdown descriptionsDropDown;

        private DbRef _dbRef;
        private ExtendedDiseaseModel _model;
        private string _selectedDescriptionHash;
        private bool _isLearningMode;

        public ExtendedDiseaseModel Model => _model; 
        
        public void Init(DbRef dbRef, ExtendedDiseaseModel model, bool isLearning)
        {
            _dbRef = dbRef;
            _model = model.Clone();
            _isLearningMode = isLearning;

            SetupUI();
        }
        
        private void SetupUI()
        {
            titleText.text = _model.Name;
            
            AddDescriptions();
        }

        private void AddDescriptions()
        {
            var data = new List<(string key, string value)>();

            var descriptions = _dbRef.SourceLoader.DiagnosisDescriptionList;

            // The reference description goes in first; First throws if no loaded description has
            // this hash.
            if (_model.DescriptionHash.IsCorrect())
            {
                var descrCorrect = descriptions.First(d => d.Hash == _model.DescriptionHash);
                data.Add((descrCorrect.Hash,descrCorrect.Name));
            }

            // Learning mode offers only the reference description; the Where keeps the reference
            // one from being added twice.
            if(!_isLearningMode)
                data.AddRange(_model.DistractorDescriptionHashes.Where(hash => hash != _model.DescriptionHash)
                    .Select(hash =>
                    {
                        var descr = descriptions.First(d => d.Hash == hash);

                        return (descr.Hash, descr.Name);
                    }));
            
            // Distinct removes repeated (hash, name) pairs; the listener below indexes this final
            // list, so dropdown index i maps to data[i].key.
            data = data.Distinct().Shuffle().ToList();
            
            descriptionsDropDown.options.Clear();
            descriptionsDropDown.AddOptions(data.Select(d => d.value).ToList());

            // Clearing old listeners keeps a repeated Init from stacking handlers that index an
            // earlier data list.
            descriptionsDropDown.onValueChanged.RemoveAllListeners();
            descriptionsDropDown.onValueChanged.AddListener(index => 
                _selectedDescriptionHash = data[index].key);

            // SetValueWithoutNotify does not fire onValueChanged, so the initial hash is set by
            // hand; with no entries it stays null.
            descriptionsDropDown.SetValueWithoutNotify(0);
            _selectedDescriptionHash = data.Count > 0 ? data[0].key : null;
        }
        
        public ExtendedDiseaseModel GetAnswer()
        {
            // With an empty dropdown the model keeps whatever selected description it already had.
            if (descriptionsDropDown.options.Any())
            {
                var selectedDescription = _dbRef.SourceLoader.DiagnosisDescriptionList
                    .First(d => d.Hash == _selectedDescriptionHash);
                
                _model.SelectedDescriptionHash = selectedDescription.Hash;
                _model.SelectedDescriptionText = selectedDescription.Name;
            }

            return _model;
        }

    }
}
