/*
 * Owns the editor's static UI tree and switches what the middle column shows. Initialize builds a
 * root component holding a middle-column container plus the pattern, instrument, header, status,
 * keyboard and two toast stacks. It then lays everything out and tries to reopen the last project.
 * The Show methods swap the container's child between the arrangement, Info, config, export and
 * file browser views, reset the view flags and block the click that caused the switch. Calling the
 * same Show method again returns to the arrangement. Each frame Update applies deferred fullscreen
 * changes, dropped files and resizes, then feeds input to an open modal or else to the tree.
 * Render draws the tree, then the modal, then the tooltip.
 */
using Raylib_cs;
using TrickyTracker.Core;
using TrickyTracker.Editing;
using TrickyTracker.Export;
using TrickyTracker.Input;
using TrickyTracker.IO;
using System.Runtime.InteropServices;

namespace TrickyTracker.UI
{
    public static class UIManager
    {
        /// <summary>
        /// Parent of every panel. Update and Draw reach panels only through it, so a panel not
        /// attached here is neither updated nor drawn.
        /// </summary>
        private static UIComponent _rootComponent = new UIComponent();
        private static PatternView? _patternView;
        /// <summary>
        /// Slot in the middle column whose children are swapped by the Show methods.
        /// RecalculateLayout sets its Bounds, and the views placed in it read them.
        /// </summary>
        private static UIComponent? _arrangementContainer;
        private static ArrangementView? _arrangementView;
        private static InstrumentEditorView? _instrumentEditorView;
        private static HelpModal _helpModal = new HelpModal();
        private static UIModal? _activeModal;
        private static AboutModal? _aboutModal;
        private static HeaderBar? _headerBar;
        private static StatusBar? _statusBar;
        private static OnscreenKeyboard? _onscreenKeyboard;
        private static InfoView? _infoView;
        /// <summary>
        /// Stats last calculated for the Info view, reused while _statsCacheDirty stays false.
        /// </summary>
        private static ProjectStats? _cachedStats;
        /// <summary>
        /// Set by RequestFullscreenToggle and acted on at the start of the next Update.
        /// </summary>
        private static bool _pendingFullscreenToggle = false;
        private static ConfigView? _configView;
        private static ExportPanel? _exportPanel;

        public static InstrumentEditorView? InstrumentEditor => _instrumentEditorView;
        /// <summary>
        /// Transient and centered at the top of the screen. Toast and the status messages in this
        /// class go here.
        /// </summary>
        private static ToastManager _topCenterToastManager = new ToastManager();
        /// <summary>
        /// Persistent stack anchored above the keyboard strip in the middle column. It holds
        /// optimization hints, and left-clicking one opens the Info view.
        /// </summary>
        private static ToastManager _bottomLeftToastManager = new ToastManager();
        private static bool _statsCacheDirty = true;
        /// <summary>
        /// The Show methods set at most one of these flags and _isFileBrowserActive. All four
        /// cleared means the arrangement is showing.
        /// </summary>
        private static bool _isInfoViewActive = false;
        private static bool _isConfigViewActive = false;
        private static bool _isExportPanelActive = false;
        
        private enum FileBrowserMode
        {
            Load,
            Save
        }
        
        private static FileBrowserMode _fileBrowserMode = FileBrowserMode.Load;
        private static bool _isFileBrowserActive = false;

        /// <summary>
        /// Set on each view switch so the click that caused the switch is not handled again by the
        /// newly shown view. It is cleared at the start of each Update.
        /// </summary>
        private static bool _blockMouseInputThisFrame = false;

        public static void ConsumeMouseClick()
        {
            _blockMouseInputThisFrame = true;
        }

        /// <summary>
        /// Reset to null at the start of each Update. Render draws the tooltip of whatever
        /// component holds it after the tree has updated.
        /// </summary>
        public static UIComponent? CurrentHover { get; set; }
        public static bool ShouldBlockMouseInput => _blockMouseInputThisFrame;

        public static void Initialize()
        {
            // The Info, config and export views start hidden in the container. ShowArrangement
            // later replaces them all with the arrangement view alone.
            _arrangementContainer = new UIComponent();
            _rootComponent.AddChild(_arrangementContainer);

            _arrangementView = new ArrangementView();
            _ = _arrangementContainer.AddChild(_arrangementView).At(0, 0);
            
            _infoView = new InfoView();
            _ = _arrangementContainer.AddChild(_infoView).At(0, 0);
            _infoView.Visible = false;
            UIComponent.CurrentFocus = null;

            _configView = new ConfigView();
            _ = _arrangementContainer.AddChild(_configView).At(0, 0);
            _configView.Visible = false;

            _exportPanel = new ExportPanel();
            _ = _arrangementContainer.AddChild(_exportPanel).At(0, 0);
            _exportPanel.Visible = false;

            _onscreenKeyboard = new OnscreenKeyboard();
            _rootComponent.AddChild(_onscreenKeyboard);

            _instrumentEditorView = new InstrumentEditorView();
            _rootComponent.AddChild(_instrumentEditorView);

            _patternView = new PatternView();
            _rootComponent.AddChild(_patternView);

            _headerBar = new HeaderBar();
            _rootComponent.AddChild(_headerBar);

            _statusBar = new StatusBar();
            _rootComponent.AddChild(_statusBar);

            _topCenterToastManager.SetTransient(true);
            _topCenterToastManager.SetCentered(true);
            // These anchors are provisional: ForceLayoutRecalculation below overwrites both
            // managers' Bounds from the screen size.
            _ = _rootComponent.AddChild(_topCenterToastManager).At(ConfigManager.GetWindowWidth() / 2, 50);

            // Persistent and centered, so this stack grows upward from its anchor and reacts to
            // clicks.
            _bottomLeftToastManager.SetTransient(false);
            _bottomLeftToastManager.SetCentered(true);
            _ = _rootComponent.AddChild(_bottomLeftToastManager).At(ConfigManager.GetWindowWidth() / 2, ConfigManager.GetWindowHeight() - 160);

            // Lays out every panel once now that all of them exist. RecalculateLayout returns
            // early while any panel it needs is still null.
            ForceLayoutRecalculation();
            
            try
            {
                // Reopens the last project from its saved path, or else from a file of the same
                // name in the data folder. An empty path skips this, and any load failure is
                // swallowed so startup continues.
                var lastFile = ConfigManager.GetLastFilePath();
                if (!string.IsNullOrEmpty(lastFile))
                {
                    if (File.Exists(lastFile))
                    {
                        ProjectIO.LoadProject(lastFile);
                    }
                    else
                    {
                        // Try finding it in the local data folder
                        string localPath = Path.Combine(ConfigManager.GetDataPath(), Path.GetFileName(lastFile));
                        if (File.Exists(localPath))
                        {
                            ProjectIO.LoadProject(localPath);
                        }
                    }
                }
            }
            catch { /* Ignore startup load errors */ }
        }

        /// <summary>
        /// Drops component focus and switches input back to segment editing.
        /// </summary>
        public static void FocusTracker()
        {
            UIComponent.CurrentFocus = null;
            InputManager.CurrentMode = InputManager.EditorMode.SegmentEdit;
        }

        /// <summary>
        /// Works as a toggle: calling it while the load browser is open closes it back to the
        /// arrangement. An open save browser is replaced by a load browser.
        /// </summary>
        public static void ShowFileBrowserForLoad()
        {
            if (_isFileBrowserActive && _fileBrowserMode == FileBrowserMode.Load)
            {
                ShowArrangement();
                return;
            }
            _fileBrowserMode = FileBrowserMode.Load;
            ShowFileBrowser();
        }

        public static void ShowFileBrowserForSave()
        {
            if (_isFileBrowserActive && _fileBrowserMode == FileBrowserMode.Save)
            {
                ShowArrangement();
                return;
            }
            _fileBrowserMode = FileBrowserMode.Save;
            ShowFileBrowser();
        }

        /// <summary>
        /// Stops playback and moves the arrangement and segment cursors back to the start before
        /// replacing the music data. It then clears undo history so no undo step refers to the old
        /// project.
        /// </summary>
        public static void CreateNewProject()
        {
            AudioEngine.Stop();
            ArrangementEditor.CurrentPosition = 0;
            ArrangementEditor.CurrentChannel = 0;
            SegmentEditor.GoToStart();
            MusicData.NewProject();
            UndoManager.Clear();
            _topCenterToastManager.Show("New project created");
        }

        public static void ExportProject()
        {
            ShowExportPanel();
        }

        /// <summary>
        /// Exports the project as 68k assembly: a data file and a code file.
        /// </summary>
        public static void ExportProjectAssembly()
        {
            // Both files go into a data folder relative to the working directory. A project named
            // "song" yields data/song-data.s and data/song-code.s, and existing files are
            // overwritten. Write errors are not caught here and reach the caller.
            string projectName = GetSafeProjectFileName();
            string dataDir = "data";
            Directory.CreateDirectory(dataDir);

            string dataFileName = $"{projectName}-data.s";
            string codeFileName = $"{projectName}-code.s";

            string dataFilePath = Path.Combine(dataDir, dataFileName);
            string codeFilePath = Path.Combine(dataDir, codeFileName);

            string dataContent = AsmExporter.ExportDataFile();
            // Ensure LF line endings for the 68k assembler
            dataContent = dataContent.Replace("\r\n", "\n");
            File.WriteAllText(dataFilePath, dataContent);

            string codeContent = AsmExporter.ExportCodeFile();
            // Ensure LF line endings for the 68k assembler
            codeContent = codeContent.Replace("\r\n", "\n");
            File.WriteAllText(codeFilePath, codeContent);

            _topCenterToastManager.Show($"Exported: {codeFileName}, {dataFileName}");
            // Opens the system file viewer on the code file; the data file sits beside it.
            RevealInFileExplorer(Path.GetFullPath(codeFilePath));
        }

        /// <summary>
        /// Exports the project as a Tricky Tracker binary file (.ttb).
        /// </summary>
        public static void ExportProjectBinary()
        {
            // Uses the same naming as the assembly export, so an unnamed project becomes
            // data/untitled.ttb.
            string projectName = GetSafeProjectFileName();
            string dataDir = "data";
            Directory.CreateDirectory(dataDir);

            string fileName = $"{projectName}.ttb";
            string filePath = Path.Combine(dataDir, fileName);

            byte[] content = BinaryExporter.ExportToBinary();
            File.WriteAllBytes(filePath, content);

            _topCenterToastManager.Show($"Exported: {fileName}");
            RevealInFileExplorer(Path.GetFullPath(filePath));
        }

        /// <summary>
        /// Windows and macOS select the file itself, Linux opens only its folder, and other
        /// platforms do nothing. A failure to start the viewer is ignored because the export has
        /// already been written by then.
        /// </summary>
        private static void RevealInFileExplorer(string filePath)
        {
            try
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    System.Diagnostics.Process.Start("explorer.exe", $"/select,\"{filePath}\"");
                }
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                {
                    System.Diagnostics.Process.Start("open", $"-R \"{filePath}\"");
                }
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    string? dir = Path.GetDirectoryName(filePath);
                    if (dir != null) System.Diagnostics.Process.Start("xdg-open", dir);
                }
            }
            catch { }
        }

        /// <summary>
        /// Blank or whitespace names become "untitled". Each character the platform forbids in file
        /// names becomes '_', so "a/b" gives "a_b".
        /// </summary>
        private static string GetSafeProjectFileName()
        {
            string name = string.IsNullOrWhiteSpace(MusicData.CurrentProjectName) ? "untitled" : MusicData.CurrentProjectName;

            char[] invalidChars = Path.GetInvalidFileNameChars();
            foreach (char c in invalidChars)
            {
                name = name.Replace(c, '_');
            }

            return name;
        }

        /// <summary>
        /// Builds a new FileBrowserView each time, sized to the container bounds just computed. In
        /// save mode it is prefilled with the project name; in load mode the name is blank.
        /// </summary>
        private static void ShowFileBrowser()
        {
            if (_arrangementContainer == null) return;
            _isFileBrowserActive = true;
            _isInfoViewActive = false;
            _isConfigViewActive = false;
            _isExportPanelActive = false;
            // The keyboard comes back under the browser, and the container takes its height.
            RecalculateLayout();
            _arrangementContainer.RemoveAllChildren();

            var bounds = _arrangementContainer.Bounds;

            bool isSaveMode = _fileBrowserMode == FileBrowserMode.Save;
            string currentName = isSaveMode ? MusicData.CurrentProjectName : "";
            
            // Starts in the last project's folder if that file still exists, otherwise in ./data.
            string initialDir = "./data";
            string lastPath = ConfigManager.GetLastFilePath();
            if (!string.IsNullOrEmpty(lastPath) && File.Exists(lastPath))
            {
                initialDir = Path.GetDirectoryName(lastPath) ?? "./data";
            }

            var browser = new FileBrowserView(initialDir, OnFileSelected, isSaveMode, currentName);
            browser.UpdateLayout(bounds);
            _ = _arrangementContainer.AddChild(browser);
        }

        private static void EnsureStandardViewsInContainer()
        {
            if (_arrangementContainer == null || _arrangementView == null || _infoView == null || _configView == null || _exportPanel == null) return;
        }

        /// <summary>
        /// Common exit from every other view. It clears all view flags, makes the arrangement the
        /// container's only child, hands input back to segment editing and recalculates the layout
        /// so the keyboard space returns.
        /// </summary>
        public static void ShowArrangement()
        {
            if (_arrangementContainer == null || _arrangementView == null) return;
            
            _arrangementContainer.RemoveAllChildren();
            _ = _arrangementContainer.AddChild(_arrangementView).At(0, 0);
            
            _isFileBrowserActive = false;
            _isInfoViewActive = false;
            _isConfigViewActive = false;
            _isExportPanelActive = false;
            _arrangementView.Visible = true;
            
            UIComponent.CurrentFocus = null;
            InputManager.CurrentMode = InputManager.EditorMode.SegmentEdit;
            
            var bounds = _arrangementContainer.Bounds;
            _arrangementView.UpdateLayout(bounds);
            
            RecalculateLayout();
            _blockMouseInputThisFrame = true;
        }

        /// <summary>
        /// Works as a toggle: calling it while the Info view is shown returns to the arrangement.
        /// Left clicks on persistent toasts also come here.
        /// </summary>
        public static void ShowInfoView()
        {
            if (_arrangementContainer == null || _infoView == null) return;

            if (_isInfoViewActive)
            {
                ShowArrangement();
                return;
            }

            _arrangementContainer.RemoveAllChildren();
            _ = _arrangementContainer.AddChild(_infoView).At(0, 0);
            _isInfoViewActive = true;
            _isFileBrowserActive = false;
            _isConfigViewActive = false;
            _isExportPanelActive = false;
            _infoView.Visible = true;
            UIComponent.CurrentFocus = null;

            var bounds = _arrangementContainer.Bounds;
            _infoView.UpdateLayout(bounds);

            RecalculateLayout();

            // Stats are recalculated only if something marked them dirty since the last
            // calculation; otherwise the cached result is shown again.
            if (_statsCacheDirty)
            {
                _infoView.MarkStale();
                _cachedStats = ProjectStats.Calculate();
                _infoView.UpdateStats(_cachedStats);
                _statsCacheDirty = false;
            }
            else if (_cachedStats != null)
            {
                _infoView.UpdateStats(_cachedStats);
            }

            _blockMouseInputThisFrame = true;
        }

        /// <summary>
        /// True only when no other middle-column view is flagged and the arrangement view exists.
        /// </summary>
        public static bool IsArrangementVisible()
        {
            return !_isFileBrowserActive && !_isInfoViewActive && !_isConfigViewActive && !_isExportPanelActive && _arrangementView != null;
        }

        /// <summary>
        /// Same toggle-and-swap pattern as ShowInfoView, without stats.
        /// </summary>
        public static void ShowConfigView()
        {
            if (_arrangementContainer == null || _configView == null) return;

            if (_isConfigViewActive)
            {
                ShowArrangement();
                return;
            }

            _arrangementContainer.RemoveAllChildren();
            _ = _arrangementContainer.AddChild(_configView).At(0, 0);
            _isConfigViewActive = true;
            _isFileBrowserActive = false;
            _isInfoViewActive = false;
            _isExportPanelActive = false;
            _configView.Visible = true;
            UIComponent.CurrentFocus = null;

            var bounds = _arrangementContainer.Bounds;
            _configView.UpdateLayout(bounds);

            RecalculateLayout();
            _blockMouseInputThisFrame = true;
        }

        /// <summary>
        /// Does nothing unless the config view is showing, so it never pulls the user out of
        /// another view.
        /// </summary>
        public static void HideConfigView()
        {
            if (_isConfigViewActive)
            {
                ShowArrangement();
            }
        }

        /// <summary>
        /// Same toggle-and-swap pattern; ExportProject routes here.
        /// </summary>
        public static void ShowExportPanel()
        {
            if (_arrangementContainer == null || _exportPanel == null) return;

            if (_isExportPanelActive)
            {
                ShowArrangement();
                return;
            }

            _arrangementContainer.RemoveAllChildren();
            _ = _arrangementContainer.AddChild(_exportPanel).At(0, 0);
            _isExportPanelActive = true;
            _isFileBrowserActive = false;
            _isInfoViewActive = false;
            _isConfigViewActive = false;
            _exportPanel.Visible = true;
            UIComponent.CurrentFocus = null;

            var bounds = _arrangementContainer.Bounds;
            _exportPanel.UpdateLayout(bounds);

            RecalculateLayout();
            _blockMouseInputThisFrame = true;
        }

        public static void HideExportPanel()
        {
            if (_isExportPanelActive)
            {
                ShowArrangement();
            }
        }

        /// <summary>
        /// Called when project data changes. If the Info view is open it is refreshed at once and
        /// the cache stays clean; otherwise the next ShowInfoView recalculates.
        /// </summary>
        public static void MarkStatsDirty()
        {
            _statsCacheDirty = true;
            if (_isInfoViewActive && _infoView != null)
            {
                _infoView.MarkStale();
                _cachedStats = ProjectStats.Calculate();
                _infoView.UpdateStats(_cachedStats);
                _statsCacheDirty = false;
            }
        }

        /// <summary>
        /// Only one modal is tracked. A new one replaces the reference, and Update sends all input
        /// to it while it is visible.
        /// </summary>
        public static void ShowModal(UIModal modal)
        {
            _activeModal = modal;
            modal.Show();
        }

        /// <summary>
        /// Closes help only if help is the tracked modal and is visible. With any other modal
        /// tracked, help becomes the tracked one instead.
        /// </summary>
        public static void ToggleHelpModal()
        {
            if (_activeModal == _helpModal && _helpModal.IsVisible)
            {
                HideModal();
            }
            else
            {
                ShowModal(_helpModal);
            }
        }

        public static void ShowAboutModal()
        {
            // Created on first use and reused afterwards.
            if (_aboutModal == null) _aboutModal = new AboutModal();
            ShowModal(_aboutModal);
        }

        public static void HideModal()
        {
            if (_activeModal != null)
            {
                _activeModal.Hide();
                _activeModal = null;
            }
        }

        /// <summary>
        /// A tracked modal that has hidden itself does not count as active.
        /// </summary>
        public static bool IsModalActive()
        {
            return _activeModal != null && _activeModal.IsVisible;
        }

        public static bool IsFileBrowserActive()
        {
            return _isFileBrowserActive;
        }

        public static bool IsInfoViewActive => _isInfoViewActive;
        public static bool IsConfigViewActive => _isConfigViewActive;
        public static bool IsExportPanelActive => _isExportPanelActive;

        /// <summary>
        /// Modes without a matching panel flash nothing.
        /// </summary>
        public static void FlashActivePanel(InputManager.EditorMode mode)
        {
            switch (mode)
            {
                case InputManager.EditorMode.SegmentEdit:
                    _patternView?.Flash();
                    break;
                case InputManager.EditorMode.ArrangementEdit:
                    _arrangementView?.Flash();
                    break;
                case InputManager.EditorMode.InstrumentEdit:
                    _instrumentEditorView?.Flash();
                    break;
            }
        }

        /// <summary>
        /// Callback from the file browser. It loads or saves according to the mode the browser was
        /// opened in, then closes the browser.
        /// </summary>
        private static void OnFileSelected(string filePath)
        {
            if (_fileBrowserMode == FileBrowserMode.Load)
            {
                ProjectIO.LoadProject(filePath);
            }
            else
            {
                ProjectIO.SaveProject(filePath);
            }
            ShowArrangement();
        }

        /// <summary>
        /// The header's fullscreen state is refreshed before RecalculateLayout reads the header
        /// height.
        /// </summary>
        public static void ForceLayoutRecalculation()
        {
            _headerBar?.UpdateFullscreenState();
            RecalculateLayout();
        }

        /// <summary>
        /// Only records the request; the toggle runs at the start of the next Update, before input
        /// is handled.
        /// </summary>
        public static void RequestFullscreenToggle()
        {
            _pendingFullscreenToggle = true;
        }

        /// <summary>
        /// Splits the screen into three columns with a 10 px left margin and 10 px gaps. The widths
        /// are 38%, 36% and 26% of the remaining space, each at least 200 px. At 1280 px wide,
        /// availableW = 1280 - 20 - 20 = 1240, giving columns of 471.2, 446.4 and 322.4. Returns
        /// early until every required panel exists.
        /// </summary>
        private static void RecalculateLayout()
        {
            if (_headerBar == null || _statusBar == null || _patternView == null || _arrangementView == null || _instrumentEditorView == null || _arrangementContainer == null) return;

            float headerHeight = _headerBar.GetHeight();
            float statusHeight = _statusBar.GetHeight();
            
            float screenW = Raylib.GetScreenWidth();
            float screenH = Raylib.GetScreenHeight();

            float gap = 10;
            float topMargin = headerHeight + 5;
            // Content runs from 5 px below the header to 10 px above the status bar.
            float contentHeight = screenH - topMargin - statusHeight - 10;

            float availableW = screenW - 20 - (2 * gap);
            float col1W = Math.Max(200, availableW * 0.38f);
            float col2W = Math.Max(200, availableW * 0.36f);
            float col3W = Math.Max(200, availableW * 0.26f);

            var headerBounds = new Rectangle(0, 0, screenW, headerHeight);
            var statusBounds = new Rectangle(0, screenH - statusHeight, screenW, statusHeight);
            var patternBounds = new Rectangle(10, topMargin, col1W, contentHeight);
            
            float keyboardHeight = 48;
            float keyboardMargin = 10;
            // Info, config and export take over the keyboard's 58 px strip. The arrangement and
            // the file browser leave that strip free below them.
            float keyboardSpace = (_isInfoViewActive || _isConfigViewActive || _isExportPanelActive) ? 0 : keyboardHeight + keyboardMargin;
            var midBounds = new Rectangle(10 + col1W + gap, topMargin, col2W, contentHeight - keyboardSpace);
            var rightBounds = new Rectangle(10 + col1W + gap + col2W + gap, topMargin, col3W, contentHeight);

            _headerBar.UpdateLayout(headerBounds);
            _statusBar.UpdateLayout(statusBounds);
            _patternView.UpdateLayout(patternBounds);
            // Hidden middle views are laid out too, so each one already has current bounds when it
            // is swapped in.
            _arrangementContainer.Bounds = midBounds;
            _arrangementView.UpdateLayout(midBounds);
            _infoView?.UpdateLayout(midBounds);
            _configView?.UpdateLayout(midBounds);
            _exportPanel?.UpdateLayout(midBounds);
            _instrumentEditorView.UpdateLayout(rightBounds);

            if (_onscreenKeyboard != null)
            {
                if (!_isInfoViewActive && !_isConfigViewActive && !_isExportPanelActive)
                {
                    // The keyboard is 20 px narrower than the middle column and centered, so it
                    // starts 10 px in from the column's left edge and 10 px below its bottom.
                    float keyboardWidth = midBounds.Width - 20;
                    float keyboardX = midBounds.X + (midBounds.Width - keyboardWidth) / 2;
                    float keyboardY = midBounds.Y + midBounds.Height + keyboardMargin;
                    _onscreenKeyboard.UpdateLayout(new Rectangle(keyboardX, keyboardY, keyboardWidth, keyboardHeight));
                }
                else
                {
                    _onscreenKeyboard.UpdateLayout(new Rectangle(0, 0, 0, 0));
                }
            }

            // Anchor for the newest persistent toast: its top edge sits 160 px above the top of
            // the keyboard strip, horizontally centered on the middle column.
            float bottomToastY = midBounds.Y + midBounds.Height + keyboardMargin - 160;
            float bottomToastX = midBounds.X + midBounds.Width / 2;
            _bottomLeftToastManager.Bounds = new Rectangle(bottomToastX, bottomToastY, 0, 0);

            // The top stack stays centered on the screen, 50 px from the top. It is recomputed
            // here so it follows window resizes.
            float topToastX = screenW / 2;
            _topCenterToastManager.Bounds = new Rectangle(topToastX, 50, 0, 0);
        }

        /// <summary>
        /// Only the first of several dropped files is used. The extension is lowercased so .TT and
        /// .tt both load. Any other type only shows a toast, and a file with no extension reports
        /// an empty type.
        /// </summary>
        private static void HandleDroppedFiles()
        {
            if (!Raylib.IsFileDropped()) return;

            string[] droppedFiles = Raylib.GetDroppedFiles();
            if (droppedFiles.Length == 0) return;

            string filePath = droppedFiles[0];
            string ext = Path.GetExtension(filePath).ToLowerInvariant();

            if (ext == ".tt")
            {
                ProjectIO.LoadProject(filePath);
                ShowArrangement();
            }
            else if (ext == ".s")
            {
                AsmImporter.ImportFromAssembly(filePath);
                ShowArrangement();
            }
            else
            {
                Toast($"Unsupported file type: {ext}", ToastManager.Severity.Notice);
            }
        }

        public static void Update()
        {
            // Consume pending window action before handling input
            if (_pendingFullscreenToggle)
            {
                _pendingFullscreenToggle = false;
                Raylib.ToggleBorderlessWindowed();
                ForceLayoutRecalculation();
            }

            HandleDroppedFiles();

            // Hover and the click block are per-frame state, so they are reset before anything can
            // set them again this frame.
            CurrentHover = null;
            _blockMouseInputThisFrame = false;

            // A resize is laid out at once, even under an open modal.
            if (Raylib.IsWindowResized())
            {
                // Window resizes get their new layout here.
                RecalculateLayout();
            }

            // An open modal takes all input: nothing else updates until it closes.
            if (_activeModal != null && _activeModal.IsVisible)
            {
                _activeModal.Update();
                return;
            }

            _rootComponent.Update();
        }

        /// <summary>
        /// Drawing order sets the stacking: the tree first, an open modal over it, then the tooltip
        /// over both.
        /// </summary>
        public static void Render()
        {
            _rootComponent.Draw();
            if (_activeModal != null && _activeModal.IsVisible)
            {
                _activeModal.Draw();
            }

            if (CurrentHover != null && !string.IsNullOrWhiteSpace(CurrentHover.TooltipText))
            {
                // A component may supply a custom area for placing its tooltip; otherwise its
                // world bounds are used.
                var bounds = CurrentHover.CustomTooltipBounds ?? CurrentHover.WorldBounds;
                DrawTooltip(CurrentHover.TooltipText, bounds);
            }
        }

        private static void DrawTooltip(string text, Rectangle componentBounds)
        {
            const int fontSize = 15;
            const float maxWidth = 500f;
            const float paddingX = 8f;
            const float paddingY = 8f;

            // Word-wrap the tooltip text
            var lines = new List<string>();
            // Greedy wrap per paragraph: words are added while the line stays within 500 px. A
            // blank paragraph becomes an empty line, and a single word wider than 500 px gets a
            // line of its own instead of being split.
            foreach (string paragraph in text.Split('\n'))
            {
                if (string.IsNullOrWhiteSpace(paragraph)) { lines.Add(""); continue; }
                var words = paragraph.Split(' ');
                string current = "";
                foreach (string word in words)
                {
                    string test = string.IsNullOrEmpty(current) ? word : current + " " + word;
                    if (Raylib.MeasureTextEx(UITheme.DefaultFont, test, fontSize, 1).X > maxWidth && !string.IsNullOrEmpty(current))
                    {
                        lines.Add(current);
                        current = word;
                    }
                    else
                        current = test;
                }
                if (!string.IsNullOrEmpty(current)) lines.Add(current);
            }

            float tw = 0f;
            foreach (string l in lines)
            {
                var sz = Raylib.MeasureTextEx(UITheme.DefaultFont, l, fontSize, 1);
                if (sz.X > tw) tw = sz.X;
            }

            float lineH = Raylib.MeasureTextEx(UITheme.DefaultFont, "Ag", fontSize, 1).Y + 2;
            float panelW = tw + paddingX * 2;
            float panelH = lines.Count * lineH + paddingY * 2;

            // Centered under the component and 8 px below it. It is kept 4 px from the side edges
            // and moved above the component if it would come within 4 px of the bottom.
            float px = componentBounds.X + (componentBounds.Width - panelW) / 2;
            float py = componentBounds.Y + componentBounds.Height + 8;

            px = Math.Clamp(px, 4, Raylib.GetScreenWidth() - panelW - 4);
            if (py + panelH > Raylib.GetScreenHeight() - 4)
                py = componentBounds.Y - panelH - 8;

            var panel = new Rectangle(px, py, panelW, panelH);
            Raylib.DrawRectangleRec(panel, new Color(40, 40, 60, 240));
            Raylib.DrawRectangleLinesEx(panel, 2, new Color(100, 150, 200, 255));

            float drawY = panel.Y + paddingY;
            foreach (string line in lines)
            {
                Raylib.DrawTextEx(UITheme.DefaultFont, line,
                    new System.Numerics.Vector2(panel.X + paddingX, drawY),
                    fontSize, 1, new Color(220, 230, 255, 255));
                drawY += lineH;
            }
        }

        /// <summary>
        /// Top-center transient toast. Passing an id updates an existing toast with that id instead
        /// of adding a new one.
        /// </summary>
        public static void Toast(string message, ToastManager.Severity level = ToastManager.Severity.Notice, string? id = null)
        {
            _topCenterToastManager.Show(message, level, id);
        }

        /// <summary>
        /// Adds to the persistent stack, which keeps the toast until it is right-clicked or
        /// cleared.
        /// </summary>
        public static void ShowBottomLeftToast(string message, ToastManager.Severity level = ToastManager.Severity.Notice, string? id = null)
        {
            _bottomLeftToastManager.Show(message, level, id);
        }

        public static void ClearBottomLeftToasts()
        {
            _bottomLeftToastManager.Clear();
        }

        /// <summary>
        /// Refills the persistent bottom stack with one hint for each kind of item that the Info
        /// view marks as used only once, and one for merged duplicate segments.
        /// </summary>
        public static void ShowOptimizationHints()
        {
            // Clearing first removes hints from an earlier call that no longer apply. Only nonzero
            // counts get a toast.
            ClearBottomLeftToasts();
            var exportData = ExportDataBuilder.Build();
            // Entries with NoteId 0 are left out of the single-use count.
            int notes = exportData.NoteEntries.Count(n => n.NoteId != 0 && n.UsageCount == 1);
            int instruments = exportData.InstrumentEntries.Count(i => i.UsageCount == 1);
            int segments = exportData.SegmentUsageCounts.Values.Count(c => c == 1);
            if (notes > 0) ShowBottomLeftToast($"{notes} note(s) used only once", ToastManager.Severity.Warning, "hint_notes");
            if (instruments > 0) ShowBottomLeftToast($"{instruments} instrument(s) used only once", ToastManager.Severity.Warning, "hint_instruments");
            if (segments > 0) ShowBottomLeftToast($"{segments} segment(s) used only once", ToastManager.Severity.Warning, "hint_segments");
            if (exportData.DeduplicatedSegments.Count > 0) ShowBottomLeftToast($"{exportData.DeduplicatedSegments.Count} duplicate segment(s) merged", ToastManager.Severity.Notice, "hint_duplicates");
        }

        /// <summary>
        /// Shows nothing when the check found no update and has no error message.
        /// </summary>
        public static void ShowStartupUpdateStatus()
        {
            if (UpdateChecker.CurrentStatus == UpdateChecker.CheckStatus.UpdateAvailable && UpdateChecker.LatestVersion != null)
            {
                Toast($"New version {UpdateChecker.LatestVersion.Version} available", ToastManager.Severity.Warning);
            }
            else if (UpdateChecker.CurrentStatus == UpdateChecker.CheckStatus.Error && !string.IsNullOrEmpty(UpdateChecker.ErrorMessage))
            {
                Toast(UpdateChecker.ErrorMessage, ToastManager.Severity.Error);
            }
        }
    }
}
