namespace Privilix.App.Views
{
    /// <summary>
    /// TorrentsPage
    /// </summary>
    public sealed partial class TorrentsPage : global::Microsoft.UI.Xaml.Controls.Page, global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        private partial class TorrentsPage_obj1_Bindings : global::Microsoft.UI.Xaml.Markup.IComponentConnector, ITorrentsPage_Bindings
        {
            private partial class TorrentsPage_obj1_BindingsTracking
            {
                public void PropertyChanged_ViewModel(global::System.Object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    global::Privilix.App.Views.TorrentsPage.TorrentsPage_obj1_Bindings bindingsTracking = this.TryGetBindingObject();
                    if (bindingsTracking != null)
                    {
                        string propName = e.PropertyName;
                        global::Privilix.App.ViewModels.TorrentsViewModel objAsType = sender as global::Privilix.App.ViewModels.TorrentsViewModel;
                        if (string.IsNullOrEmpty(propName))
                        {
                            if (objAsType != null)
                            {
                                bindingsTracking.Update_ViewModel_WaitingForVpn(objAsType.WaitingForVpn, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_RuleOff(objAsType.RuleOff, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_NetworkProblem(objAsType.NetworkProblem, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_HasSelection(objAsType.HasSelection, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_ShowSettings(objAsType.ShowSettings, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_SettingsStatus(objAsType.SettingsStatus, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_MaxActiveText(objAsType.MaxActiveText, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_SeedRatioText(objAsType.SeedRatioText, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_SeedMinutesText(objAsType.SeedMinutesText, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_Dht(objAsType.Dht, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_Anonymous(objAsType.Anonymous, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_Sequential(objAsType.Sequential, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_DownloadLimitText(objAsType.DownloadLimitText, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_UploadLimitText(objAsType.UploadLimitText, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_EncryptionIndex(objAsType.EncryptionIndex, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_RequireVpn(objAsType.RequireVpn, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_ListenPortText(objAsType.ListenPortText, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_DownloadFolder(objAsType.DownloadFolder, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_LeakLines(objAsType.LeakLines, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_LeakBusy(objAsType.LeakBusy, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_LeakKind(objAsType.LeakKind, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_LeakVerdict(objAsType.LeakVerdict, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_DetailTab(objAsType.DetailTab, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_Peers(objAsType.Peers, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_MaskAddresses(objAsType.MaskAddresses, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_SelectedDownLimitText(objAsType.SelectedDownLimitText, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_SelectedUpLimitText(objAsType.SelectedUpLimitText, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_SelectedCategory(objAsType.SelectedCategory, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_SelectedLimitStatus(objAsType.SelectedLimitStatus, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_SelectedIsSequential(objAsType.SelectedIsSequential, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_SelectedPieces(objAsType.SelectedPieces, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_Fraction(objAsType.Fraction, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_PercentText(objAsType.PercentText, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_SelectedRateText(objAsType.SelectedRateText, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_SelectedIsPaused(objAsType.SelectedIsPaused, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_SelectedName(objAsType.SelectedName, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_SelectedStateLine(objAsType.SelectedStateLine, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_SelectedSize(objAsType.SelectedSize, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_Events(objAsType.Events, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_LibraryCaption(objAsType.LibraryCaption, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_HasTorrents(objAsType.HasTorrents, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_Selected(objAsType.Selected, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_SearchText(objAsType.SearchText, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_SortIndex(objAsType.SortIndex, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_IsAdding(objAsType.IsAdding, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_LastError(objAsType.LastError, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_DefaultAppKind(objAsType.DefaultAppKind, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_DefaultAppText(objAsType.DefaultAppText, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_IsDefaultApp(objAsType.IsDefaultApp, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_AddStatus(objAsType.AddStatus, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_MagnetText(objAsType.MagnetText, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_DhtSummary(objAsType.DhtSummary, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_DhtKind(objAsType.DhtKind, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_DhtNote(objAsType.DhtNote, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_PeerSummary(objAsType.PeerSummary, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_EncryptedSummary(objAsType.EncryptedSummary, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_TotalUp(objAsType.TotalUp, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_PeakUpText(objAsType.PeakUpText, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_TotalDown(objAsType.TotalDown, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_PeakDownText(objAsType.PeakDownText, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_NoVpnConfigured(objAsType.NoVpnConfigured, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_ActiveProgress(objAsType.ActiveProgress, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_ActiveCountText(objAsType.ActiveCountText, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_LibrarySummary(objAsType.LibrarySummary, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_BoundLine(objAsType.BoundLine, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_EngineCaption(objAsType.EngineCaption, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_HeroKind(objAsType.HeroKind, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_HeroHeadline(objAsType.HeroHeadline, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_HeroDetail(objAsType.HeroDetail, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_RuleStatus(objAsType.RuleStatus, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_IsBusyState(objAsType.IsBusyState, DATA_CHANGED);
                                bindingsTracking.Update_ViewModel_HeroGlyph(objAsType.HeroGlyph, DATA_CHANGED);
                            }
                        }
                        else
                        {
                            switch (propName)
                            {
                                case "WaitingForVpn":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_WaitingForVpn(objAsType.WaitingForVpn, DATA_CHANGED);
                                    }
                                    break;
                                case "RuleOff":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_RuleOff(objAsType.RuleOff, DATA_CHANGED);
                                    }
                                    break;
                                case "NetworkProblem":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_NetworkProblem(objAsType.NetworkProblem, DATA_CHANGED);
                                    }
                                    break;
                                case "HasSelection":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_HasSelection(objAsType.HasSelection, DATA_CHANGED);
                                    }
                                    break;
                                case "ShowSettings":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_ShowSettings(objAsType.ShowSettings, DATA_CHANGED);
                                    }
                                    break;
                                case "SettingsStatus":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_SettingsStatus(objAsType.SettingsStatus, DATA_CHANGED);
                                    }
                                    break;
                                case "MaxActiveText":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_MaxActiveText(objAsType.MaxActiveText, DATA_CHANGED);
                                    }
                                    break;
                                case "SeedRatioText":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_SeedRatioText(objAsType.SeedRatioText, DATA_CHANGED);
                                    }
                                    break;
                                case "SeedMinutesText":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_SeedMinutesText(objAsType.SeedMinutesText, DATA_CHANGED);
                                    }
                                    break;
                                case "Dht":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_Dht(objAsType.Dht, DATA_CHANGED);
                                    }
                                    break;
                                case "Anonymous":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_Anonymous(objAsType.Anonymous, DATA_CHANGED);
                                    }
                                    break;
                                case "Sequential":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_Sequential(objAsType.Sequential, DATA_CHANGED);
                                    }
                                    break;
                                case "DownloadLimitText":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_DownloadLimitText(objAsType.DownloadLimitText, DATA_CHANGED);
                                    }
                                    break;
                                case "UploadLimitText":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_UploadLimitText(objAsType.UploadLimitText, DATA_CHANGED);
                                    }
                                    break;
                                case "EncryptionIndex":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_EncryptionIndex(objAsType.EncryptionIndex, DATA_CHANGED);
                                    }
                                    break;
                                case "RequireVpn":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_RequireVpn(objAsType.RequireVpn, DATA_CHANGED);
                                    }
                                    break;
                                case "ListenPortText":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_ListenPortText(objAsType.ListenPortText, DATA_CHANGED);
                                    }
                                    break;
                                case "DownloadFolder":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_DownloadFolder(objAsType.DownloadFolder, DATA_CHANGED);
                                    }
                                    break;
                                case "LeakLines":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_LeakLines(objAsType.LeakLines, DATA_CHANGED);
                                    }
                                    break;
                                case "LeakBusy":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_LeakBusy(objAsType.LeakBusy, DATA_CHANGED);
                                    }
                                    break;
                                case "LeakKind":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_LeakKind(objAsType.LeakKind, DATA_CHANGED);
                                    }
                                    break;
                                case "LeakVerdict":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_LeakVerdict(objAsType.LeakVerdict, DATA_CHANGED);
                                    }
                                    break;
                                case "DetailTab":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_DetailTab(objAsType.DetailTab, DATA_CHANGED);
                                    }
                                    break;
                                case "Peers":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_Peers(objAsType.Peers, DATA_CHANGED);
                                    }
                                    break;
                                case "MaskAddresses":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_MaskAddresses(objAsType.MaskAddresses, DATA_CHANGED);
                                    }
                                    break;
                                case "SelectedDownLimitText":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_SelectedDownLimitText(objAsType.SelectedDownLimitText, DATA_CHANGED);
                                    }
                                    break;
                                case "SelectedUpLimitText":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_SelectedUpLimitText(objAsType.SelectedUpLimitText, DATA_CHANGED);
                                    }
                                    break;
                                case "SelectedCategory":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_SelectedCategory(objAsType.SelectedCategory, DATA_CHANGED);
                                    }
                                    break;
                                case "SelectedLimitStatus":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_SelectedLimitStatus(objAsType.SelectedLimitStatus, DATA_CHANGED);
                                    }
                                    break;
                                case "SelectedIsSequential":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_SelectedIsSequential(objAsType.SelectedIsSequential, DATA_CHANGED);
                                    }
                                    break;
                                case "SelectedPieces":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_SelectedPieces(objAsType.SelectedPieces, DATA_CHANGED);
                                    }
                                    break;
                                case "Fraction":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_Fraction(objAsType.Fraction, DATA_CHANGED);
                                    }
                                    break;
                                case "PercentText":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_PercentText(objAsType.PercentText, DATA_CHANGED);
                                    }
                                    break;
                                case "SelectedRateText":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_SelectedRateText(objAsType.SelectedRateText, DATA_CHANGED);
                                    }
                                    break;
                                case "SelectedIsPaused":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_SelectedIsPaused(objAsType.SelectedIsPaused, DATA_CHANGED);
                                    }
                                    break;
                                case "SelectedName":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_SelectedName(objAsType.SelectedName, DATA_CHANGED);
                                    }
                                    break;
                                case "SelectedStateLine":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_SelectedStateLine(objAsType.SelectedStateLine, DATA_CHANGED);
                                    }
                                    break;
                                case "SelectedSize":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_SelectedSize(objAsType.SelectedSize, DATA_CHANGED);
                                    }
                                    break;
                                case "Events":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_Events(objAsType.Events, DATA_CHANGED);
                                    }
                                    break;
                                case "LibraryCaption":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_LibraryCaption(objAsType.LibraryCaption, DATA_CHANGED);
                                    }
                                    break;
                                case "HasTorrents":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_HasTorrents(objAsType.HasTorrents, DATA_CHANGED);
                                    }
                                    break;
                                case "Selected":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_Selected(objAsType.Selected, DATA_CHANGED);
                                    }
                                    break;
                                case "SearchText":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_SearchText(objAsType.SearchText, DATA_CHANGED);
                                    }
                                    break;
                                case "SortIndex":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_SortIndex(objAsType.SortIndex, DATA_CHANGED);
                                    }
                                    break;
                                case "IsAdding":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_IsAdding(objAsType.IsAdding, DATA_CHANGED);
                                    }
                                    break;
                                case "LastError":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_LastError(objAsType.LastError, DATA_CHANGED);
                                    }
                                    break;
                                case "DefaultAppKind":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_DefaultAppKind(objAsType.DefaultAppKind, DATA_CHANGED);
                                    }
                                    break;
                                case "DefaultAppText":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_DefaultAppText(objAsType.DefaultAppText, DATA_CHANGED);
                                    }
                                    break;
                                case "IsDefaultApp":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_IsDefaultApp(objAsType.IsDefaultApp, DATA_CHANGED);
                                    }
                                    break;
                                case "AddStatus":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_AddStatus(objAsType.AddStatus, DATA_CHANGED);
                                    }
                                    break;
                                case "MagnetText":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_MagnetText(objAsType.MagnetText, DATA_CHANGED);
                                    }
                                    break;
                                case "DhtSummary":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_DhtSummary(objAsType.DhtSummary, DATA_CHANGED);
                                    }
                                    break;
                                case "DhtKind":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_DhtKind(objAsType.DhtKind, DATA_CHANGED);
                                    }
                                    break;
                                case "DhtNote":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_DhtNote(objAsType.DhtNote, DATA_CHANGED);
                                    }
                                    break;
                                case "PeerSummary":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_PeerSummary(objAsType.PeerSummary, DATA_CHANGED);
                                    }
                                    break;
                                case "EncryptedSummary":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_EncryptedSummary(objAsType.EncryptedSummary, DATA_CHANGED);
                                    }
                                    break;
                                case "TotalUp":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_TotalUp(objAsType.TotalUp, DATA_CHANGED);
                                    }
                                    break;
                                case "PeakUpText":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_PeakUpText(objAsType.PeakUpText, DATA_CHANGED);
                                    }
                                    break;
                                case "TotalDown":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_TotalDown(objAsType.TotalDown, DATA_CHANGED);
                                    }
                                    break;
                                case "PeakDownText":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_PeakDownText(objAsType.PeakDownText, DATA_CHANGED);
                                    }
                                    break;
                                case "NoVpnConfigured":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_NoVpnConfigured(objAsType.NoVpnConfigured, DATA_CHANGED);
                                    }
                                    break;
                                case "ActiveProgress":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_ActiveProgress(objAsType.ActiveProgress, DATA_CHANGED);
                                    }
                                    break;
                                case "ActiveCountText":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_ActiveCountText(objAsType.ActiveCountText, DATA_CHANGED);
                                    }
                                    break;
                                case "LibrarySummary":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_LibrarySummary(objAsType.LibrarySummary, DATA_CHANGED);
                                    }
                                    break;
                                case "BoundLine":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_BoundLine(objAsType.BoundLine, DATA_CHANGED);
                                    }
                                    break;
                                case "EngineCaption":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_EngineCaption(objAsType.EngineCaption, DATA_CHANGED);
                                    }
                                    break;
                                case "HeroKind":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_HeroKind(objAsType.HeroKind, DATA_CHANGED);
                                    }
                                    break;
                                case "HeroHeadline":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_HeroHeadline(objAsType.HeroHeadline, DATA_CHANGED);
                                    }
                                    break;
                                case "HeroDetail":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_HeroDetail(objAsType.HeroDetail, DATA_CHANGED);
                                    }
                                    break;
                                case "RuleStatus":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_RuleStatus(objAsType.RuleStatus, DATA_CHANGED);
                                    }
                                    break;
                                case "IsBusyState":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_IsBusyState(objAsType.IsBusyState, DATA_CHANGED);
                                    }
                                    break;
                                case "HeroGlyph":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_HeroGlyph(objAsType.HeroGlyph, DATA_CHANGED);
                                    }
                                    break;
                            }
                        }
                        bindingsTracking.CompleteUpdate(DATA_CHANGED);
                    }
                }

                public void UpdateChildListeners_ViewModel(global::Privilix.App.ViewModels.TorrentsViewModel obj)
                {
                    if (obj != cache_ViewModel)
                    {
                        if (cache_ViewModel != null)
                        {
                            ((global::System.ComponentModel.INotifyPropertyChanged)cache_ViewModel).PropertyChanged -= this.PropertyChanged_ViewModel;
                            this.cache_ViewModel = null;
                        }
                        if (obj != null)
                        {
                            cache_ViewModel = obj;
                            ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += this.PropertyChanged_ViewModel;
                        }
                    }
                }
                public void PropertyChanged_ViewModel_LeakLines(global::System.Object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    global::Privilix.App.Views.TorrentsPage.TorrentsPage_obj1_Bindings bindingsTracking = this.TryGetBindingObject();
                    if (bindingsTracking != null)
                    {
                        string propName = e.PropertyName;
                        global::System.Collections.ObjectModel.ObservableCollection<global::Privilix.App.Services.LeakLine> objAsType = sender as global::System.Collections.ObjectModel.ObservableCollection<global::Privilix.App.Services.LeakLine>;
                        if (string.IsNullOrEmpty(propName))
                        {
                            if (objAsType != null)
                            {
                                bindingsTracking.Update_ViewModel_LeakLines_Count(objAsType.Count, DATA_CHANGED);
                            }
                        }
                        else
                        {
                            switch (propName)
                            {
                                case "Count":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_LeakLines_Count(objAsType.Count, DATA_CHANGED);
                                    }
                                    break;
                            }
                        }
                        bindingsTracking.CompleteUpdate(DATA_CHANGED);
                    }
                }
                public void CollectionChanged_ViewModel_LeakLines(global::System.Object sender, global::System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
                {
                    global::Privilix.App.Views.TorrentsPage.TorrentsPage_obj1_Bindings bindingsTracking = this.TryGetBindingObject();
                    if (bindingsTracking != null)
                    {
                        global::System.Collections.ObjectModel.ObservableCollection<global::Privilix.App.Services.LeakLine> objAsType = sender as global::System.Collections.ObjectModel.ObservableCollection<global::Privilix.App.Services.LeakLine>;
                        if (objAsType != null)
                        {
                            bindingsTracking.Update_ViewModel_LeakLines_Count(objAsType.Count, DATA_CHANGED);
                        }
                        bindingsTracking.CompleteUpdate(DATA_CHANGED);
                    }
                }

                public void UpdateChildListeners_ViewModel_LeakLines(global::System.Collections.ObjectModel.ObservableCollection<global::Privilix.App.Services.LeakLine> obj)
                {
                    if (obj != cache_ViewModel_LeakLines)
                    {
                        if (cache_ViewModel_LeakLines != null)
                        {
                            ((global::System.ComponentModel.INotifyPropertyChanged)cache_ViewModel_LeakLines).PropertyChanged -= this.PropertyChanged_ViewModel_LeakLines;
                            ((global::System.Collections.Specialized.INotifyCollectionChanged)cache_ViewModel_LeakLines).CollectionChanged -= this.CollectionChanged_ViewModel_LeakLines;
                            this.cache_ViewModel_LeakLines = null;
                        }
                        if (obj != null)
                        {
                            cache_ViewModel_LeakLines = obj;
                            ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += this.PropertyChanged_ViewModel_LeakLines;
                            ((global::System.Collections.Specialized.INotifyCollectionChanged)obj).CollectionChanged += this.CollectionChanged_ViewModel_LeakLines;
                        }
                    }
                }
                public void PropertyChanged_ViewModel_Peers(global::System.Object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    global::Privilix.App.Views.TorrentsPage.TorrentsPage_obj1_Bindings bindingsTracking = this.TryGetBindingObject();
                    if (bindingsTracking != null)
                    {
                        string propName = e.PropertyName;
                        global::System.Collections.ObjectModel.ObservableCollection<global::Privilix.App.ViewModels.PeerRow> objAsType = sender as global::System.Collections.ObjectModel.ObservableCollection<global::Privilix.App.ViewModels.PeerRow>;
                        if (string.IsNullOrEmpty(propName))
                        {
                            if (objAsType != null)
                            {
                                bindingsTracking.Update_ViewModel_Peers_Count(objAsType.Count, DATA_CHANGED);
                            }
                        }
                        else
                        {
                            switch (propName)
                            {
                                case "Count":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_Peers_Count(objAsType.Count, DATA_CHANGED);
                                    }
                                    break;
                            }
                        }
                        bindingsTracking.CompleteUpdate(DATA_CHANGED);
                    }
                }
                public void CollectionChanged_ViewModel_Peers(global::System.Object sender, global::System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
                {
                    global::Privilix.App.Views.TorrentsPage.TorrentsPage_obj1_Bindings bindingsTracking = this.TryGetBindingObject();
                    if (bindingsTracking != null)
                    {
                        global::System.Collections.ObjectModel.ObservableCollection<global::Privilix.App.ViewModels.PeerRow> objAsType = sender as global::System.Collections.ObjectModel.ObservableCollection<global::Privilix.App.ViewModels.PeerRow>;
                        if (objAsType != null)
                        {
                            bindingsTracking.Update_ViewModel_Peers_Count(objAsType.Count, DATA_CHANGED);
                        }
                        bindingsTracking.CompleteUpdate(DATA_CHANGED);
                    }
                }

                public void UpdateChildListeners_ViewModel_Peers(global::System.Collections.ObjectModel.ObservableCollection<global::Privilix.App.ViewModels.PeerRow> obj)
                {
                    if (obj != cache_ViewModel_Peers)
                    {
                        if (cache_ViewModel_Peers != null)
                        {
                            ((global::System.ComponentModel.INotifyPropertyChanged)cache_ViewModel_Peers).PropertyChanged -= this.PropertyChanged_ViewModel_Peers;
                            ((global::System.Collections.Specialized.INotifyCollectionChanged)cache_ViewModel_Peers).CollectionChanged -= this.CollectionChanged_ViewModel_Peers;
                            this.cache_ViewModel_Peers = null;
                        }
                        if (obj != null)
                        {
                            cache_ViewModel_Peers = obj;
                            ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += this.PropertyChanged_ViewModel_Peers;
                            ((global::System.Collections.Specialized.INotifyCollectionChanged)obj).CollectionChanged += this.CollectionChanged_ViewModel_Peers;
                        }
                    }
                }
                public void PropertyChanged_ViewModel_Events(global::System.Object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    global::Privilix.App.Views.TorrentsPage.TorrentsPage_obj1_Bindings bindingsTracking = this.TryGetBindingObject();
                    if (bindingsTracking != null)
                    {
                        string propName = e.PropertyName;
                        global::System.Collections.ObjectModel.ObservableCollection<global::Privilix.App.ViewModels.EventRow> objAsType = sender as global::System.Collections.ObjectModel.ObservableCollection<global::Privilix.App.ViewModels.EventRow>;
                        if (string.IsNullOrEmpty(propName))
                        {
                            if (objAsType != null)
                            {
                                bindingsTracking.Update_ViewModel_Events_Count(objAsType.Count, DATA_CHANGED);
                            }
                        }
                        else
                        {
                            switch (propName)
                            {
                                case "Count":
                                    if (objAsType != null)
                                    {
                                        bindingsTracking.Update_ViewModel_Events_Count(objAsType.Count, DATA_CHANGED);
                                    }
                                    break;
                            }
                        }
                        bindingsTracking.CompleteUpdate(DATA_CHANGED);
                    }
                }
            }
        }
    }
}
