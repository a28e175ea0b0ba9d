/*
 * Drives a loading screen whose progress is a byte-weighted average of per-bundle load progress,
 * using bundle sizes read from client_meta when StartProgress runs. StartShow classifies the level
 * as startup, location or arena, and each OnUpdate first recomputes widget visibility and then
 * widget values, so images, texts and the bar follow the latest progress. A first-loading flag,
 * kept in PlayerPrefs against the version string, switches between staged first-run backgrounds
 * and the normal ones, and is cleared once progress reaches 0.95. While LoginForm.instance exists
 * the elapsed-time counter is held at zero.
 */
using Common;
using Common.Logger;
using Geom2d;
using Graphics;
using Logic;
using SharedTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Rect = Geom2d.Rect;

namespace Gui {
	public class LoadingForm : Form {
		#region Support Types

		public class Sizer : ImageWidget {
			public const string TypeName = "LoadingForm.sizer";

			public Sizer()
				: base() {
				// Do nothing.
			}

			public override void OnUpdateSequence() {
				Rect _newRect = new Rect(WorldRect);
				// Scales the height to keep the image's aspect ratio at full width: a 960x640 rect
				// with a 1024x768 image gives height 720, which is taller, so the rect moves up by
				// (720-640)>>1 = 40 to stay vertically centred.
				_newRect.Size = new Size(_newRect.Size.Width, mImageRect.Height * _newRect.Size.Width / mImageRect.Width);
				if (_newRect.Height < WorldRect.Height) {
					_newRect.Position += new Vector(0, (WorldRect.Height - _newRect.Height) >> 1);
				} else if (_newRect.Height > WorldRect.Height) {
					_newRect.Position -= new Vector(0, (_newRect.Height - WorldRect.Height) >> 1);
				}

				// The rect is always computed, but the image is queued only when it is valid.
				if (mImage.IsValid) {
					Graphics.Sequencer.PushImage(mSequence, _newRect, mImage, mImageRect);
				}
			}
		}

		#endregion

		#region Constants

		/// <summary>
		/// The tip index is rerolled each time _progressTime crosses a multiple of this value.
		/// </summary>
		private const int _randomChangeTime = 10; // sec
		private const int _iWaitTimeLimit = 15; // В случае, когда грузится модель в 3д, прогрессбар должен разогнуться до конца, а не зависнуть.
		private const string IsFirstLoadingName = "isFirstLoading"; 
		public const string TypeName = "LoadingForm";
		/// <summary>
		/// Progress is split into this many steps for _iFirstLoadingTextBottom, so 0.875 becomes
		/// step 26.
		/// </summary>
		private const short _iFirstLoadingTextBottomCount = 30;

		#endregion

		#region Private Members

		private Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(LoadingForm));
		private LogicSession _session = GameCore.getSession();

		[BindWidget("back")]
		protected ImageWidget _back;
		[BindWidget("logo")]
		protected ImageWidget _logo;
		[BindWidget("paper")]
		protected ImageWidget _paper;
		[BindWidget("text")]
		protected RichTextWidget _text;
		[BindWidget("progress_back")]
		protected ImageWidget _progressBack;
		[BindWidget("waitBack")]
		protected Widget _waitBack;
		[BindWidget("progress")]
		protected ProgressWidget _progress;
		[BindWidget("version")]
		protected RichTextWidget _version;
		[BindWidget("topText")]
		protected RichTextWidget _topText;
		[BindWidget("footerText")]
		protected RichTextWidget _footerText;
		[BindWidget("progressText")]
		protected RichTextWidget _progressText;
		[BindWidget("progressSmallText")]
		protected RichTextWidget _progressSmallText;
		[BindWidget("waitText")]
		protected RichTextWidget _waitText;

		private System.Random _random = new System.Random();

		private int _randomInt = 0;

		private BundleLoader.LevelType _levelType = BundleLoader.LevelType.LevelTypeStartup;
		private float _progressLoading = 0.0f;
		private float _progressTime = 0.0f;

		private string _levelName = string.Empty;
		private bool _isStartup = false;
		private bool _isLocation = false;
		private bool _isArena = false;
		private bool _isSmallLoading = false;

		/// <summary>
		/// Ascending thresholds read by _updateIndex: progress above 0, 0.5 and 0.8 selects indices
		/// 1, 2 and 3.
		/// </summary>
		private float[] _progressComics = new float[] { 0.0f, 0.5f, 0.8f };

		private bool _wasLoginForm = false;

		int _iBackChangeTime = 2;

		private Rect[] text_comics_rects = new Rect[] { 
			new Rect(55,  480, 180, 65), 
			new Rect(295, 130, 135, 65), 
			new Rect(212, 205, 155, 70), 
			new Rect(530, 475, 180, 65), 
			new Rect(95,  212, 100, 30), 
			new Rect(270, 310, 90,  45), 
			new Rect(560, 225, 120, 50), 
			new Rect(0,   0,   100, 20), 
			new Rect(55,  238, 140, 45), 
			new Rect(397, 140, 165, 85), 
			new Rect(515, 468, 150, 30), 
			new Rect(530, 510, 150, 30) };

		private Rect[] text_comics_small_rects = new Rect[] { 
			new Rect(51,  425, 180, 65), 
			new Rect(291, 92,  135, 65), 
			new Rect(208, 167, 155, 70), 
			new Rect(526, 420, 180, 65), 
			new Rect(91,  174, 100, 30), 
			new Rect(266, 272, 90,  45), 
			new Rect(556, 187, 120, 50), 
			new Rect(0,   0,   100, 20), 
			new Rect(51,  200, 140, 45), 
			new Rect(393, 102, 165, 85), 
			new Rect(511, 430, 150, 30), 
			new Rect(540, 462, 150, 30) };

		bool _isFirstLoading = true;
		short _iFirstLoadingBackIndex;
		short _iFirstLoadingTextTop;
		short _iFirstLoadingTextBottom;
		bool _bLocalizationUpdated = false;
		private List<BundleLoader.BundleInfo> _bundleInfos = new List<BundleLoader.BundleInfo>();
		private Dictionary<string, long> _boudlesSizes = new Dictionary<string, long>();
		long _totalBytes = 0;
		long _completedBytes = 0;

		/// <summary>
		/// First-run background names under "loading/", chosen by which third of the progress has
		/// been reached.
		/// </summary>
		string[] _firstLoadingBacks = { "firstBack", "secondBack", "thirdBack" };

		/// <summary>
		/// -1 means no width has been recorded yet, so the first update is not treated as a resize.
		/// </summary>
		int _widthOnPrevUpdate = -1;

		#endregion

		#region Constructor

		public LoadingForm() {
			// Reset runs only when the instance is exactly LoadingForm, not a derived form.
			if (GetType() == typeof(LoadingForm)) {
				Reset();
			}
			// The stored value is written by _updateFormElementsValue when progress reaches 0.95,
			// so later launches of the same version skip the first-run visuals.
			_isFirstLoading = (PlayerPrefs.GetString(IsFirstLoadingName, string.Empty) != VersionNumber.getVersionString());
		}

		#endregion

		#region Methods

		#region Form

		public override void OnUpdate(float theDelta) {
			base.OnUpdate(theDelta);
			_progressTime += theDelta;
			if (LoginForm.instance != null) {
				_progressTime = 0;
			}

			// Rerolls the tip when the screen width changed since the last frame, or when elapsed
			// time crossed a 10-second boundary this frame: going from 9.98 to 10.01 with delta
			// 0.03 gives (int)1.001 = 1 against (int)0.998 = 0. Next(31) yields 0..30, used as the
			// LF_Tip_ suffix.
			if ((_widthOnPrevUpdate != -1 && _widthOnPrevUpdate != Screen.width) || ((int)(_progressTime / _randomChangeTime) != (int)((_progressTime - theDelta) / _randomChangeTime))) {
				_randomInt = _random.Next(31);	
			}
			_widthOnPrevUpdate = Screen.width;
			// A scaled width of 960 or less selects the fore_comics_small_ image names.
			_isSmallLoading = (Manager.Singleton.ScaledSize.width <= 960);
			// Visibility is settled before values, and both run every frame.
			_updateFormElementsVisible();
			_updateFormElementsValue();
		}

		#endregion

		public void StartShow(string levelName, bool isFirstTutorial) {
			// Setting the flag to true makes the next visibility pass show the info panel again
			// through SetLoadInfoVisible.
			_bSetLoadInfoVisible = true;
			_levelType = GameCore.getBundleLoader().GetLevelType(levelName);
			_levelName = levelName;
			_randomInt = _random.Next(31);

			_isStartup = (_levelType == BundleLoader.LevelType.LevelTypeStartup);
			_isLocation = (_levelType == BundleLoader.LevelType.LevelTypeLocation);
			_isArena = (_levelType == BundleLoader.LevelType.LevelTypeArena);

			_updateFormElementsVisible();
			_updateFormElementsValue();
		}

		/// <summary>
		/// Fills _boudlesSizes from client_meta under meta/bundles/&lt;name&gt;/size. A bundle
		/// without a folder there is logged and recorded with size 0, so it adds nothing to
		/// progress. If client_meta itself does not load, no entry is added. A name already in the
		/// dictionary makes Add throw, which the catch logs, and the earlier size is kept.
		/// </summary>
		public void StartProgress(string levelName, bool isFirstTutorial) {
			this._bundleInfos = GameCore.getBundleLoader().GetLevelBundles(levelName, isFirstTutorial);
			if (_bundleInfos == null) {
				this._log.Error("{0}: _bundleInfos is null. \n", TypeName);
				return;
			}

			foreach (BundleLoader.BundleInfo _childBundle in _bundleInfos) {
				if (_childBundle != null) {
					try {
						bool cantParse = true;
						Storage.CStorageFolder meta_root = ResourceLoader.loadData("client_meta");
						if (meta_root != null) {
							Storage.CStorageFolder bundles = meta_root.GetFolderMustPresent("meta").GetFolderMustPresent("bundles");
							long size = 0;
							if (bundles != null) {
								Storage.CStorageFolder _child = bundles.GetFolder(_childBundle.mName);
								if (_child != null) {
									size = _child.GetItemAsInt64("size");
									cantParse = false;
								}
							}
							this._boudlesSizes.Add(_childBundle.mName, size);
						}

						if (cantParse) {
							this._log.Error("{0}: error while parsing client_meta.xml. BundleName {1}", TypeName, _childBundle.mName);
						}
					} catch (Exception exception) {
						this._log.Error("{0}: error while parsing client_meta.xml. \n{1}\n", TypeName, exception.Message);
					}
				}
			}
		}

		/// <summary>
		/// Later assignments override earlier ones: base widgets are forced visible,
		/// SetLoadInfoVisible may then hide the info group, and the first-run and login rules
		/// finally decide the progress and wait widgets.
		/// </summary>
		private void _updateFormElementsVisible() {
			if (_back != null) {
				_back.Visible = true;
			}
			if (_logo != null) {
				_logo.Visible = true;
			}
			if (_paper != null) {
				_paper.Visible = true;
			}
			if (_text != null) {
				_text.Visible = true;
			}
			if (_progressBack != null) {
				_progressBack.Visible = true;
			}
			if (_progressSmallText != null) {
				_progressSmallText.Visible = true;
			}
			if (_progress != null) {
				_progress.Visible = true;
			}

			if (_version != null) {
				_version.Visible = true;
				_version.Text = VersionNumber.getVersionStringWithRev();
			}

			SetLoadInfoVisible(_bSetLoadInfoVisible);

			//скрываем/показываем элементы если это первый запуск
			if (_topText != null) {
				_topText.Visible = (LoginForm.instance == null) && _isFirstLoading;
			}

			if (_footerText != null) {
				_footerText.Visible = LoginForm.instance == null;
			}
			if (_progressBack != null) {
				_progressBack.Visible = _isFirstLoading;
				// Past the 15-second limit the progress back depends only on the absence of the
				// login form, no longer on the first-run flag.
				if (_iWaitTimeLimit < _progressTime) {
					//если прошло больше времени чем указанный лимит, то прогрессбар скрываем
					_progressBack.Visible = LoginForm.instance == null;
					_progressText.Visible = _isFirstLoading;
				}
				// The small caption always follows the progress back's final visibility.
				_progressSmallText.Visible = _progressBack.Visible;
			}
			if (_waitBack != null) {
				_waitBack.Visible = !_isFirstLoading && LoginForm.instance == null;
				if (_iWaitTimeLimit < _progressTime) {
					//если прошло больше времени чем указанный лимит, то надпись с ожиданием скрываем
					_waitBack.Visible = false;
				}
			}
		}

		private void _updateFormElementsValue() {
			// _updateProgress also updates the back and top-text indices that the image and text
			// helpers below read, so it must run first.
			_progressLoading = _updateProgress();
			int _iImageIndex = _updateIndex(_progressLoading);
			string _backImage = _updateBackImage(_iImageIndex);
			string _foreImage = _updateForeImage(_iImageIndex);
			string _textString = _updateText(_progressLoading);
			// Progress at or above 0.95 counts as finished for the first run, and the version is
			// stored so later launches are not treated as first runs.
			if ((_progressLoading >= 0.95f) && (_isFirstLoading)) {
				PlayerPrefs.SetString(IsFirstLoadingName, VersionNumber.getVersionString());
				PlayerPrefs.Save();
				_isFirstLoading = false;
			}


			if (_back != null) {
				if (_back.ImageId != _backImage && !string.IsNullOrEmpty(_backImage)) {
					_back.ImageId = _backImage;
				}
				// The back widget is resized to its image's native size every frame.
				_back.Height = _back.Image.Height;
				_back.Width = _back.Image.Width;
			}

			if (_progress != null) {
				_progress.Value = _progressLoading;
				_progress.Invalidate();
			}

			//#54939:[iOS] Стартовое окно flash текст закеширован
			if (_progressText != null) {
				string progressTextId = "LF_ProgressText";
				if (TextManager.Singleton.IsText(progressTextId)) {
					// Shows bytes as MiB with one decimal, e.g. 5,242,880 completed bytes gives
					// "5.0".
					_progressText.Text = TextManager.Singleton.ParseAndFormat(progressTextId, string.Format("{0:0.0}", _completedBytes / 1024.0f / 1024.0f), string.Format("{0:0.0}", _totalBytes / 1024.0f / 1024.0f));
				}
			}
			if (_progressSmallText != null) {
				string progressTextId = "LF_LoadTextSmall";
				if (TextManager.Singleton.IsText(progressTextId)) {
					_progressSmallText.Text = TextManager.Singleton.ParseAndFormat(progressTextId);
				}
			}
			if (_waitText != null) {
				string progressTextId = "LF_LoadTextBig";
				if (TextManager.Singleton.IsText(progressTextId)) {
					_waitText.Text = TextManager.Singleton.ParseAndFormat(progressTextId);
				}
			}


			if (_text != null && _text.Text != _textString && !string.IsNullOrEmpty(_textString)) {
				_text.Text = _textString;
			}

			//#54642: На локациях вместо LF_Info_ФифтиФифти подставляет литерал LF_Info_Fifty Fifty
			if (_topText != null) {
				// The top text id follows the back index (0..2) and falls back to index 0 when
				// that text does not exist.
				string progressTextId = "LF_TopText_" + _iFirstLoadingTextTop.ToString();
				if (!TextManager.Singleton.IsText(progressTextId)) {
					//Временный хак для того чтобы создание не падало
					_iFirstLoadingTextTop = 0;
					progressTextId = "LF_TopText_" + _iFirstLoadingTextTop.ToString();
				}
				if (TextManager.Singleton.IsText(progressTextId)) {
					_topText.TextId = progressTextId;
				}
			}
			if (_footerText != null) {
				string progressTextIdRnd = "LF_Tip_" + _randomInt.ToString();
				if (TextManager.Singleton.IsText(progressTextIdRnd) && TextManager.Singleton.IsText("LF_FooterText")) {
					_footerText.Text = TextManager.Singleton.ParseAndFormat("LF_FooterText", progressTextIdRnd);
				}
			}

		}

		/// <summary>
		/// Example: bundle A has 100 MB at 0.5 and bundle B has 300 MB at 1.0, so 350 of 400 MB are
		/// done and progress is 0.875. Bundles with a null name or no recorded size count as 0
		/// bytes. With no bundles, or a total of 0, progress is 0, and the result is clamped to [0,
		/// 1].
		/// </summary>
		private float _updateProgress() {
			float _progress = 0.0f;
			_totalBytes = 0;
			_completedBytes = 0;

			if (_bundleInfos != null && _boudlesSizes != null) {
				foreach (BundleLoader.BundleInfo _bundleInfo in _bundleInfos) {
					long _size = 0;
					float _sizeProgress = 0;
					if (_bundleInfo.mName != null) {
						_sizeProgress = GameCore.getBundleLoader()._assetsLoader.GetBundleLoadProgress(_bundleInfo.mName);
						_boudlesSizes.TryGetValue(_bundleInfo.mName, out _size);
					}
					_totalBytes += _size;
					_completedBytes += (long)(_size * _sizeProgress);
				}
				_progress = (_totalBytes > 0) ? (float)_completedBytes / (float)_totalBytes : 0;

				_progress = Mathf.Min(_progress, 1f);
				_progress = Mathf.Max(_progress, 0f);
			}

			var fIndex = 1f / (_firstLoadingBacks.Length);
			// Truncates progress into thirds: 0.875 gives 2.6, so index 2, and 1.0 gives 3, which
			// is clamped to the last index, 2.
			_iFirstLoadingBackIndex = (short)(_progress / fIndex);
			if (_iFirstLoadingBackIndex >= _firstLoadingBacks.Length)
				_iFirstLoadingBackIndex = System.Convert.ToInt16(_firstLoadingBacks.Length - 1);

			_iFirstLoadingTextTop = _iFirstLoadingBackIndex;

			fIndex = 1f / (_iFirstLoadingTextBottomCount);
			// Convert.ToInt16 on a float rounds to the nearest integer, with ties going to the
			// even value, rather than truncating.
			_iFirstLoadingTextBottom = System.Convert.ToInt16(_progress / fIndex);

			return _progress;
		}

		/// <summary>
		/// Every threshold is tested and the last one exceeded wins, so 0 gives the default 1, 0.6
		/// gives 2 and 0.9 gives 3.
		/// </summary>
		private int _updateIndex(float completedRatio) {
			int _returnIndex = 1;
			for (int i = 0; i < 3; i++) {
				if (completedRatio > _progressComics[i]) {
					_returnIndex = i + 1;
				}
			}
			return _returnIndex;
		}

		private string _updateBackImage(int index) {
			string _result = string.Empty;

			// Once a login form has been seen the latch stays set, so after login a startup back
			// becomes back_location instead of the last first-run background.
			if (LoginForm.instance != null) {
				_wasLoginForm = true;
			}

			if (_isStartup) {
				if (_isFirstLoading) {
					_result = "loading/" + _firstLoadingBacks[_iFirstLoadingBackIndex];
				}
				else {
					if ((LoginForm.instance == null) && (!_wasLoginForm)) {
						_result = "loading/" + _firstLoadingBacks[_firstLoadingBacks.Length - 1];
					} else {
						if (LoginForm.instance != null) {
							_result = "loading/back";
						}
						else {
							_result = "textures/interface/loading/back_location";
						}	
					}
					
				}
			} else {
				if (_isLocation) {
					_result = "textures/interface/loading/back_location";
				} else if (_isArena) {
					_result = "textures/interface/loading/back_battle";
				} else {
					_result = "textures/interface/loading/back_location";
				}
			}

			// Outside startup, an active session event appends "_" plus the event type's name to
			// the path.
			if (!_isStartup && _session != null && _session.activeEventType != SharedTypes.EventType.None) {
				_result += string.Format("_{0}", _session.activeEventType);
			}

			return _result;
		}

		/// <summary>
		/// Only startup levels get a foreground image. The name combines the comic index with the
		/// small or regular layout; other levels get an empty string.
		/// </summary>
		private string _updateForeImage(int index) {
			string _result = string.Empty;
			if (_isStartup) {
				if (_isSmallLoading) {
					_result = "loading/fore_comics_small_" + index.ToString();
				}
				else {
					_result = "loading/fore_comics_" + index.ToString();
				}
			}
			return _result;
		}

		/// <summary>
		/// Below 0.99 the phrase index is (int)(ratio*6), so 0.5 gives LF_Phrase_3 and the range is
		/// 0..5. From 0.99 upward the text becomes LF_F_ plus the level name. In the startup branch
		/// both the first-run and repeat texts are gated on LF_LoadingTextFirst existing.
		/// </summary>
		private string _updateText(float completedRatio) {
			string _result = string.Empty;
			if (completedRatio < 0.99f) {
				if (_isStartup) {
					if (TextManager.Singleton.IsText("LF_LoadingTextFirst")) {
						if (_isFirstLoading) {
							_result = TextManager.Singleton.ParseAndFormat("LF_LoadingTextFirst", "LF_PleaseWait", "LF_Phrase_" + (int)(completedRatio * 6));
						}
						else {
							_result = TextManager.Singleton.ParseAndFormat("LF_LoadingTextSecond", "LF_Phrase_" + (int)(completedRatio * 6));
						}
					}
				}
				else {
					if (TextManager.Singleton.IsText("LF_LoadingTextSecond")) {
						_result = TextManager.Singleton.ParseAndFormat("LF_LoadingTextSecond", "LF_Tip_" + _randomInt);
					}
				}
			}
			else {
				string _levelText = "LF_F_" + _levelName;
				_result = TextManager.Singleton.ParseAndFormat(_levelText);
			}

			return _result;
		}

		#region LoadForm CreateInfo
		private bool _bSetLoadInfoVisible = true;

		/// <summary>
		/// The flag is stored even when the form is hidden, and because _updateFormElementsVisible
		/// reapplies it every frame, it takes effect once the form becomes visible.
		/// </summary>
		public void SetLoadInfoVisible( bool bVisible ) {
			bool bUpdate = true;
			bUpdate = _bSetLoadInfoVisible != bVisible;
			_bSetLoadInfoVisible = bVisible;

			if (Visible) {
				_paper.Visible = bVisible;
				_logo.Visible = bVisible;
				_progress.Visible = bVisible;
				_progressBack.Visible = bVisible;
				_progressSmallText.Visible = bVisible;
				_text.Visible = bVisible;
				_waitBack.Visible = bVisible;
			}
		}

		#endregion
		#endregion

		#region Form
		public override void OnActivate() {
			base.OnActivate();
			updateLogo();
		}

		/// <summary>
		/// Escape is swallowed, and every other key goes to the base form.
		/// </summary>
		public override void KeyDown(KeyCode key) {
			// We don't have a skip loading button now,
			// so Escape does not work.
			if (key == KeyCode.Escape) {
				return;
			}
			else
				base.KeyDown(key);
		}

		#endregion
		/// <summary>
		/// Only Korean swaps the logo; for other languages the logo widget keeps its current image.
		/// </summary>
		public void updateLogo() {
			if (GameCore.gameLanguage == "ko") {
				_logo.ImageId = "loading/logo_korean";
			}
		}
	}
}
