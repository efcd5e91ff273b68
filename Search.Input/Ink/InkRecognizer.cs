/*
 * Turns successive batches of ink strokes into ranked text phrases. Each batch assigned through
 * InputData replaces the strokes in a working InkManager and is shifted so its left and top edges
 * sit at a running starting point. It is then cloned into a cache manager that accumulates every
 * batch since the last ClearCache, laid out left to right with a gap after each batch.
 * RecognizeAsync runs the handwriting recognizer over that cache, joins the candidates of each
 * segment into phrases, and refines the gap from the top phrase. A ManualResetEvent serves as a
 * timed lock around clearing, copying and recognition, and setting CultureInfo switches the
 * recognizer of both managers together.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.UI.Input.Inking;
using Search.Toolkit.Logger;

namespace Search.Input.Ink
{
    public class InkRecognizer : IInputProvider
    {
        /// <summary>
        /// Floor for the gap between batches, in ink coordinate units; AddSpace also uses it as a
        /// multiplier.
        /// </summary>
        private const double MinimumSpaceBetweenCharacters = 20;
        /// <summary>
        /// Timeout in milliseconds for each wait on _inkManagerUnlockedEvent; callers go ahead
        /// after it expires whether or not the event was set.
        /// </summary>
        private const int MaxWaitTimeForInkLock = 1000;
        /// <summary>
        /// Signalled means no clearing, copying or recognition is running; each such step waits on
        /// it, resets it, and sets it again when done, including on its caught-exception path.
        /// </summary>
        private readonly ManualResetEvent _inkManagerUnlockedEvent = new ManualResetEvent(true);
        private CultureInfo _cultureInfo;
        /// <summary>
        /// Maps each culture from the name table to the platform recognizer that reports the
        /// matching name; filled in the constructor.
        /// </summary>
        private Dictionary<CultureInfo, Windows.UI.Input.Inking.InkRecognizer> _availableInputRecognizers;
        private IInput _inputData;
        /// <summary>
        /// Working manager holding only the latest batch; it is cleared each time InputData is
        /// assigned.
        /// </summary>
        private readonly InkManager _inkManager;
        /// <summary>
        /// Accumulates clones of every batch since the last ClearCache; recognition runs over this
        /// manager and GetInkManagerCache returns it.
        /// </summary>
        private InkManager _inkManagerCache;
        /// <summary>
        /// Gap placed after the cache's right edge. The value -1 means unset, so the first copy
        /// derives it from stroke height, and later recognitions overwrite it.
        /// </summary>
        private double _spaceBetweenCharacters = -1;

        /// <summary>
        /// Target for the next batch's left and top edges; Y stays 0 after InitCache and only X
        /// advances.
        /// </summary>
        private Point _startingPoint;
        /// <summary>
        /// Extra X offset applied by a pending AddSpace, kept so RemoveSpace can subtract exactly
        /// that much; 0 means none is pending.
        /// </summary>
        private double _spacingAddedForSpaceCharacter;

        /// <summary>
        /// Order matters: the working manager must exist before recognizers are queried, and the
        /// cache is built last with its own default recognizer. CultureInfo is still null here, so
        /// both managers get the first recognizer the platform reports rather than a culture
        /// lookup.
        /// </summary>
        public InkRecognizer()
        {
            LogHelper.Log("===> new _inkManager");
            _inkManager = new InkManager();
            LogHelper.Log("<=== new _inkManager");

            LogHelper.Log(">> SetDefaultRecognizer(_inkManager)");
            SetDefaultRecognizer(_inkManager);
            LogHelper.Log("<< SetDefaultRecognizer(_inkManager)");

            GetSupportedRecognizers();

            InitCache();
        }

        public IList<CultureInfo> AvailableInputLanguages
        {
            // Builds a new list from the recognizer map's keys on every read, so changing the
            // returned list leaves the map untouched.
            get
            {
                IList<CultureInfo> availableCultures = new List<CultureInfo>();
                foreach (var kvp in _availableInputRecognizers)
                {
                    availableCultures.Add(kvp.Key);
                }

                return availableCultures;
            }
        }

        public CultureInfo CultureInfo
        {
            get { return _cultureInfo; }

            // SetRecognizer runs first and throws on null, which leaves the culture unchanged and
            // raises no event. The event fires before the field is updated, so its old culture is
            // the previous value.
            set
            {
                SetRecognizer(value);
                InputLanguageChanged?.Invoke(this, new InputLanguageChangedEventArgs(_cultureInfo, value));
                _cultureInfo = value;
            }
        }

        public IInput InputData
        {
            get
            {
                return _inputData;
            }

            set
            {
                // A null value is ignored and keeps the previous input and strokes.
                if (value != null)
                {
                    // Only the working manager is cleared; earlier batches stay in the cache so
                    // recognition covers all of them.
                    ClearStrokes();
                    _inputData = value;

                    if (_inputData.Data != null)
                    {
                        foreach (var dataObject in _inputData.Data)
                        {
                            // Objects that are not InkStroke are skipped, and clones are added so
                            // the repositioning below moves copies instead of the caller's
                            // strokes.
                            var stroke = dataObject as InkStroke;
                            if (stroke != null)
                            {
                                _inkManager.AddStroke(stroke.Clone());
                            }
                        }

                        // A copy that hits an ExternalException returns false and is tried once
                        // more; the second result is not checked.
                        if (!CopyStrokesToCache())
                        {
                            CopyStrokesToCache();
                        }
                    }
                }
            }
        }

        public event EventHandler InputLanguageChanged;

        /// <summary>
        ///     Provides recognition results for the entered ink content.
        ///     Not to be called parallelly
        /// </summary>
        public async Task<IRecognizedResults> RecognizeAsync()
        {
            IRecognizedResults recognizedResults;
            try
            {
                if (_inkManager != null)
                {
                    // The event stays reset across the await, so CopyStrokesToCache, ClearStrokes
                    // and InitCache wait, up to the timeout, while recognition runs.
                    _inkManagerUnlockedEvent.WaitOne(MaxWaitTimeForInkLock);
                    _inkManagerUnlockedEvent.Reset();
                    var inkManagerCache = _inkManagerCache;
                    // Each result is one recognized segment with its own ranked list of text
                    // candidates.
                    var recognitionResults = await inkManagerCache.RecognizeAsync(InkRecognitionTarget.All);

                    var results = new InkInputRecognition();
                    IList<string> phraseCandidates = new List<string>();
                    // One row per segment; row i holds the candidates of segment i in rank order.
                    var inkCandidates = new string[recognitionResults.Count][];

                    int candidateCount = 0;
                    bool duplicatesAvoided = false;
                    // If any two segments have identical candidate lists in the same order, the
                    // scan stops and only segment 0 is used below. Example: segments ["cat","cot"]
                    // and ["cat","cot"] match, so the phrases are just "cat" and "cot".
                    if (recognitionResults.Count > 0)
                    {
                        for (int i = 0; i < recognitionResults.Count && !duplicatesAvoided; i++)
                        {
                            //Remove duplicated from multiple recognition results
                            for (int j = i + 1; j < recognitionResults.Count; ++j)
                            {
                                IReadOnlyList<string> candidatesResultI = recognitionResults[i].GetTextCandidates();
                                IReadOnlyList<string> candidatesResultJ = recognitionResults[j].GetTextCandidates();

                                if (candidatesResultI.Count == candidatesResultJ.Count)
                                {
                                    bool foundDuplicate = true;
                                    for (int m = 0; m < candidatesResultI.Count; ++m)
                                    {
                                        if (candidatesResultI[m] != candidatesResultJ[m])
                                        {
                                            foundDuplicate = false;
                                            break;
                                        }
                                    }

                                    if (foundDuplicate)
                                    {
                                        duplicatesAvoided = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // Either all segments or, once a duplicate was found, just the first.
                    var maxRecognitionResults = duplicatesAvoided ? 1 : recognitionResults.Count;
                    // A failure while reading candidates is logged, and phrase building continues
                    // with the rows gathered so far.
                    try
                    {
                        for (int i = 0; i < maxRecognitionResults; i++)
                        {
                            var candidates = recognitionResults[i].GetTextCandidates();
                            inkCandidates[i] = new string[candidates.Count];

                            // candidateCount ends as the length of the longest candidate list,
                            // which sets how many phrases are produced.
                            if (candidates.Count > candidateCount)
                            {
                                candidateCount = candidates.Count;
                            }
                            for (int j = 0; j < candidates.Count; j++)
                            {
                                inkCandidates[i][j] = candidates[j];
                                LogHelper.Log("Word " + candidates[j]);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        LogHelper.LogException("Exception in handling GetTextCandidates:", e);
                    }

                    // Phrase i joins the i-th candidate of each segment with spaces and stops at
                    // the first segment that has fewer than i+1 candidates. Example: segments
                    // ["hello","hallo"] and ["world"] give "hello world" and then "hallo".
                    for (int i = 0; i < candidateCount; i++)
                    {
                        var phrase = string.Empty;
                        for (int j = 0; j < maxRecognitionResults; j++)
                        {
                            if (i >= inkCandidates[j].Length)
                            {
                                break;
                            }

                            // No space is added while the phrase is still empty, so an empty first
                            // candidate leaves no leading space.
                            if (!string.IsNullOrEmpty(phrase))
                            {
                                phrase += " ";
                            }

                            phrase += inkCandidates[j][i];
                        }
                        phraseCandidates.Add(phrase);
                        LogHelper.Log("Phrase " + phrase);
                    }
                    results.SetResults(phraseCandidates);
                    // The top phrase, spaces included, tunes the gap used before the next batch.
                    if (phraseCandidates.Count > 0)
                    {
                        SetSpacingUsingRecognition(phraseCandidates[0], inkManagerCache);
                    }
                    // Released only after the spacing update, which also reads the cache's
                    // strokes.
                    _inkManagerUnlockedEvent.Set();

                    recognizedResults = results;
                }
                else
                {
                    recognizedResults = null;
                }
            }
            catch (Exception e)
            {
                LogHelper.LogException("RecognizeAsync()", e);
                recognizedResults = null;
                _inkManagerUnlockedEvent.Set();

            }

            return recognizedResults;
        }

        /// <summary>
        /// Returns the cache manager itself, so callers see the accumulated strokes and can change
        /// them directly.
        /// </summary>
        public InkManager GetInkManagerCache()
        {
            return _inkManagerCache;
        }

        /// <summary>
        /// Empties the cache and moves the starting point back to the origin; the learned gap
        /// between batches is kept.
        /// </summary>
        public void ClearCache()
        {
            InitCache();
            _spacingAddedForSpaceCharacter = 0;
        }

        /// <summary>
        /// Does nothing before any batch has been placed (X still 0), and does nothing while a
        /// space is already pending, so at most one space is added until RemoveSpace or the next batch.
        /// </summary>
        public void AddSpace()
        {
            if (_startingPoint.X <= 0 || Math.Abs(_spacingAddedForSpaceCharacter) > 0.01)
            {
                return;
            }
            // The offset is the current gap, or the floor when no gap is learned yet, times
            // MinimumSpaceBetweenCharacters. It is remembered so RemoveSpace can undo it exactly.
            // Example: a gap of 30 adds 600.
            _spacingAddedForSpaceCharacter = (_spaceBetweenCharacters <= 0 ? MinimumSpaceBetweenCharacters : _spaceBetweenCharacters) * MinimumSpaceBetweenCharacters;
            _startingPoint.X += _spacingAddedForSpaceCharacter;
        }

        /// <summary>
        /// Moves the starting point back by the pending space offset. It does nothing when none is
        /// pending, so a second call changes nothing.
        /// </summary>
        public void RemoveSpace()
        {
            if (Math.Abs(_spacingAddedForSpaceCharacter) < 0.01)
            {
                return;
            }

            _startingPoint.X -= _spacingAddedForSpaceCharacter;
            _spacingAddedForSpaceCharacter = 0;
        }

        /// <summary>
        /// Applies the same recognizer to both managers so the current batch and the cache always
        /// agree. The first map entry whose full culture name matches is used, else the first whose
        /// two-letter language matches.
        /// </summary>
        private void SetRecognizer(CultureInfo cultureInfo)
        {
            // A null culture throws before either manager changes.
            if (cultureInfo == null)
            {
                throw new System.ArgumentNullException(nameof(cultureInfo));
            }

            bool isSet = false;

            foreach (var kvp in _availableInputRecognizers)
            {
                var info = kvp.Key;

                //first attempt to find the exact recognizer
                if (info.TextInfo.CultureName == cultureInfo.TextInfo.CultureName)
                {
                    _inkManager.SetDefaultRecognizer(kvp.Value);
                    _inkManagerCache.SetDefaultRecognizer(kvp.Value);

                    LogHelper.Log("SetDefaultRecognizer " + cultureInfo.TextInfo.CultureName);
                    isSet = true;
                    break;
                }

                //request is for a less refined language tag look for the highest priority language with the request TwoLetterISOLanguageName
                //an exact recognizer later in the map still replaces it
                if (!isSet && info.TwoLetterISOLanguageName == cultureInfo.TwoLetterISOLanguageName)
                {
                    _inkManager.SetDefaultRecognizer(kvp.Value);
                    _inkManagerCache.SetDefaultRecognizer(kvp.Value);

                    LogHelper.Log("SetDefaultRecognizer " + cultureInfo.TextInfo.CultureName);
                    isSet = true;
                }
            }

            // With no match both managers keep their previous recognizer and no exception is
            // raised.
            if (!isSet)
            {
                LogHelper.Log("SetDefaultRecognizer failed, unable to find recognizer for " + cultureInfo.TextInfo.CultureName);
            }
        }

        /// <summary>
        /// Used while a manager is being set up. With no culture chosen yet, as in the constructor,
        /// it picks the first recognizer the platform reports; otherwise it defers to the culture
        /// lookup.
        /// </summary>
        private void SetDefaultRecognizer(InkManager inkManager)
        {
            if (CultureInfo == null)
            {
                LogHelper.Log("Starting inkManager.GetRecognizers()");
                var recognizers = inkManager.GetRecognizers();
                LogHelper.Log("Returning from inkManager.GetRecognizers()");
                // If no recognizer is reported, the manager's recognizer is left unchanged.
                if (recognizers != null && recognizers.Count>0)
                {
                    LogHelper.Log("Starting inkManager.SetDefaultRecognizer()");
                    inkManager.SetDefaultRecognizer(recognizers[0]);
                    LogHelper.Log("Returning from inkManager.SetDefaultRecognizer()");

                    LogHelper.Log("SetDefaultRecognizer " + recognizers[0].Name);
                }
                return;
            }
            
            SetRecognizer(CultureInfo);
        }

        /// <summary>
        /// Rebuilds the culture map from the working manager's recognizers and keeps only those
        /// whose names appear in the table; if none are reported the map is left as it was.
        /// </summary>
        private void GetSupportedRecognizers()
        {
            var recognizers = _inkManager.GetRecognizers();
            if (recognizers != null && recognizers.Count > 0)
            {
                if (_availableInputRecognizers == null)
                {
                    _availableInputRecognizers = new Dictionary<CultureInfo, Windows.UI.Input.Inking.InkRecognizer>();
                }

                _availableInputRecognizers.Clear();

                var supportedRecognizerList = CreateSupportedRecognizerList();
                foreach (var recognizer in recognizers)
                {
                    // Names are compared exactly, so a recognizer whose reported name differs in
                    // any character is not offered.
                    if (supportedRecognizerList.ContainsKey(recognizer.Name))
                    {
                        InsertCulture(recognizer, recognizer.Name, supportedRecognizerList[recognizer.Name]);
                    }
                }
            }
        }

        /// <summary>
        /// Create a list of supported recognizers to map the culture names properly.
        /// WPF and WinFormis are based .NET framework, which can provide the culture name directly.
        /// There is inconsistency in Windows Runtime, the culture name is not matched to the actual
        /// recognizer's language. We need to manually map it.
        /// </summary>
        /// <returns>The dictionary-pair of recognizer and culture names</returns>
        private Dictionary<string, string> CreateSupportedRecognizerList()
        {
            var supportedRecognizerList = new Dictionary<string, string>
            {
                {"Microsoft 日本語手書き認識エンジン", "ja"},
                {"Microsoft English (UK) Handwriting Recognizer", "en-GB"},
                {"Microsoft English (Canada) Handwriting Recognizer", "en-CA"},
                {"Microsoft English (Australia) Handwriting Recognizer", "en-AU"},
                {"Microsoft English (US) Handwriting Recognizer", "en"}, //en-US only shows up in the language tag

                {"Microsoft-Handschrifterkennung - Deutsch (Schweiz)", "de-CH"},
                {"Microsoft-Handschrifterkennung - Deutsch", "de"},

                {"Reconocedor de escritura en Español (México) de Microsoft", "es-MX"},
                {"Reconocedor de escritura en Español (Argentina) de Microsoft", "es-AR"},
                {"Reconocimiento de escritura a mano en español de Microsoft", "es"},

                {"Reconnaissance d'écriture Microsoft - Français", "fr"},

                {"Riconoscimento grafia italiana Microsoft", "it"},

                {"Microsoft Nederlandstalige handschriftherkenning", "nl"},
                {"Microsoft Nederlandstalige (België) handschriftherkenning", "nl-BE"},

                {"Microsoft 中文(简体)手写识别器", "zh"},
                {"Microsoft 中文(繁體)手寫辨識器", "zh-Hant"},
                {"Microsoft система распознавания русского рукописного ввогда", "ru"},

                {"Reconhecedor de Manuscrito da Microsoft para Português (Brasil)", "pt-BR"},
                {"Reconhecedor de escrita manual da Microsoft para português", "pt-PT"},

                {"Microsoft 한글 필기 인식기", "ko"},
                {"System rozpoznawania polskiego pisma odręcznego firmy Microsoft", "pl"},

                {"Microsoft Handskriftstolk för svenska", "sv"},
            };
            return supportedRecognizerList;
        }

        /// <summary>
        /// A tag the system cannot turn into a CultureInfo is logged, and that recognizer is left
        /// out instead of aborting the scan.
        /// </summary>
        private void InsertCulture(Windows.UI.Input.Inking.InkRecognizer recognizer, string recognizerName, string culture)
        {
            try
            {
                if (recognizer.Name == recognizerName)
                {
                    _availableInputRecognizers.Add(new CultureInfo(culture), recognizer);
                }
            }
            catch (CultureNotFoundException)
            {
                LogHelper.Log("InsertCulture Failed " + culture);
            }
        }

        /// <summary>
        /// Selecting all Strokes before Copying or deleting required
        /// </summary>
        private bool SelectAllStrokes()
        {
            // Marks every stroke in the working manager as selected so that MoveSelected and
            // DeleteSelected act on all of them. Returns false only when there is no working
            // manager.
            if (_inkManager != null)
            {
                IReadOnlyList<InkStroke> inkStrokes = _inkManager.GetStrokes();
                foreach (var inkStroke in inkStrokes)
                {
                    inkStroke.Selected = true;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Places the working batch after the cached ink and clones it into the cache. Returns
        /// false when there is no working manager or an ExternalException occurs.
        /// </summary>
        private bool CopyStrokesToCache()
        {
            if (_inkManager == null)
            {
                return false;
            }

            try
            {
                if (SelectAllStrokes())
                {
                    _inkManagerUnlockedEvent.WaitOne(MaxWaitTimeForInkLock);
                    _inkManagerUnlockedEvent.Reset();

                    //get bounding box of existing strokes
                    double minLeft = double.MaxValue;
                    double minTop = double.MaxValue;
                    {
                        IReadOnlyList<InkStroke> inkStrokes = _inkManager.GetStrokes();
                        foreach (var inkStroke in inkStrokes)
                        {
                            Rect rect = inkStroke.BoundingRect;
                            minLeft = Math.Min(rect.Left, minLeft);
                            minTop = Math.Min(inkStroke.BoundingRect.Top, minTop);
                        }
                    }

                    //Transform the starting point to be under minTop
                    {
                        // Example: a starting point of (230, 0) with the batch's top-left at (50,
                        // 40) moves every stroke by (180, -40), so the batch begins at X 230 with
                        // its top on Y 0.
                        var offsetX = _startingPoint.X - minLeft;
                        var offsetY = _startingPoint.Y - minTop;

                        //Move the strokes near the (_startingPoint.X, _startingPoint.Y)
                        _inkManager.MoveSelected(new Point(offsetX, offsetY));
                    }

                    //Copy to the cache
                    {
                        IReadOnlyList<InkStroke> inkStrokes = _inkManager.GetStrokes();
                        foreach (var inkStroke in inkStrokes)
                        {
                            // Clones go into the cache, so clearing the working manager later
                            // leaves them in place.
                            _inkManagerCache.AddStroke(inkStroke.Clone());
                        }
                    }

                    //Update the rect again for the next
                    {
                        var boundingRect = _inkManagerCache.BoundingRect;
                        LogHelper.Log("_startingPoint: " + _startingPoint);
                        LogHelper.Log("boundingRect: " + boundingRect);
                        // While the gap is still unset it becomes 20% of the cache's height, never
                        // under 20. Example: a height of 150 gives 30, and a height of 60 gives
                        // 20.
                        if (_spaceBetweenCharacters < 0)
                        {
                            _spaceBetweenCharacters = Math.Max(MinimumSpaceBetweenCharacters, boundingRect.Height * 0.2);
                        }
                        // The next batch starts one gap right of everything in the cache. Example:
                        // cache right edge 200 and gap 30 put the next X at 230; a pending
                        // AddSpace is included because it shifted this batch, which takes it up.
                        _startingPoint.X = boundingRect.Right + _spaceBetweenCharacters;
                        _spacingAddedForSpaceCharacter = 0;
                        LogHelper.Log("new _startingPoint: " + _startingPoint);
                    }
                    _inkManagerUnlockedEvent.Set();
                }
                return true;
            }
            catch (ExternalException)
            {
                //possible of internal errors caused by cloning an empty strike
                _inkManagerUnlockedEvent.Set();
                return false;
            }
        }

        /// <summary>
        /// Deletes every stroke from the working manager under the timed lock; the cache is not
        /// touched.
        /// </summary>
        private void ClearStrokes()
        {
            _inkManagerUnlockedEvent.WaitOne(MaxWaitTimeForInkLock);
            _inkManagerUnlockedEvent.Reset();
            if (SelectAllStrokes())
            {
                _inkManager.DeleteSelected();
            }
            _inkManagerUnlockedEvent.Set();
        }

        /// <summary>
        /// The first call creates the cache in inking mode with a default recognizer. Later calls
        /// keep the same manager and its recognizer and only delete its strokes. Both paths reset
        /// the starting point to the origin.
        /// </summary>
        private void InitCache()
        {
            if (_inkManagerCache == null)
            {
                _inkManagerCache = new InkManager { Mode = InkManipulationMode.Inking };
                SetDefaultRecognizer(_inkManagerCache);
            }
            else
            {
                _inkManagerUnlockedEvent.WaitOne(MaxWaitTimeForInkLock);
                _inkManagerUnlockedEvent.Reset();
                IReadOnlyList<InkStroke> inkStrokes = _inkManagerCache.GetStrokes();
                foreach (var inkStroke in inkStrokes)
                {
                    inkStroke.Selected = true;
                }

                _inkManagerCache.DeleteSelected();
                _inkManagerUnlockedEvent.Set();
            }

            _startingPoint = new Point(0, 0);
        }

        /// <summary>
        /// Estimates a width per character from the top phrase and sets the gap to a quarter of it,
        /// floored at MinimumSpaceBetweenCharacters; phrases shorter than two characters leave the
        /// gap unchanged.
        /// </summary>
        private void SetSpacingUsingRecognition(string recognitionResult, InkManager inkManager)
        {
            if (recognitionResult.Length >= 2)
            {
                double widthOfAllStrokes = 0;

                IReadOnlyList<InkStroke> inkStrokes = inkManager.GetStrokes();
                foreach (var inkStroke in inkStrokes)
                {
                    // Each stroke's box width is summed separately, so overlapping strokes are all
                    // counted.
                    widthOfAllStrokes += inkStroke.BoundingRect.Width;
                }

                // Spaces between segments count as characters. Example: strokes totalling 400 wide
                // with the phrase "ab cd" give 80 per character and a quarter of 20, so the floor
                // of 20 applies; a total of 600 gives 120 and a gap of 30.
                double averageWidth = widthOfAllStrokes / recognitionResult.Length;

                //Don't let the null space to be too small
                if (averageWidth * 0.25 > MinimumSpaceBetweenCharacters)
                {
                    _spaceBetweenCharacters = averageWidth * 0.25;
                }
                else
                {
                    _spaceBetweenCharacters = MinimumSpaceBetweenCharacters;
                }
            }
        }
    }
}
