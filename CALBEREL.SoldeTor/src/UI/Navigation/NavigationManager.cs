/*
 * Tracks which page the app is showing and routes page changes through one shared instance. Most
 * DisplayView methods build a page, record it with SetCurrentView, then push it normally or
 * modally; Background, Connect and Main instead replace Application.Current.MainPage.
 * SetCurrentView maps the page's type to CurrentViewType and, for those three root views, to
 * CurrentViewTypeMain and CurrentViewMain, broadcasting changes through MessagingCenter. Pops,
 * modal pops and changes to the navigation stack (watched by reflection after a main-page
 * replacement) call SetCurrentView again and raise OnShown or OnUnload. Other methods fan out over
 * the web views in the modal and navigation stacks to run script functions, reload them or pass
 * the connection state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using CALBEREL.Atlas.PushNotifications.Client;
using CALBEREL.GUI.Framework;
using CALBEREL.SoldeTor.Base;
using CALBEREL.SoldeTor.Chats;
using CALBEREL.SoldeTor.Environment;
using CALBEREL.SoldeTor.Environment.Core;
using CALBEREL.SoldeTor.Localization;
using CALBEREL.SoldeTor.Logging;
using CALBEREL.SoldeTor.Mvc.Dto.Chats;
using CALBEREL.SoldeTor.Mvc.Dto.Contacts;
using CALBEREL.SoldeTor.Mvc.Dto.Conversations;
using CALBEREL.SoldeTor.Mvc.Dto.Meetings;
using CALBEREL.SoldeTor.Mvc.Dto.Model;
using CALBEREL.SoldeTor.Net;
using CALBEREL.SoldeTor.Settings;
using CALBEREL.SoldeTor.UI.Controls;
using CALBEREL.SoldeTor.UI.Resources;
using CALBEREL.SoldeTor.UI.ViewModels;
using CALBEREL.SoldeTor.UI.Views;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using SoldeTor.Softphone.Core.Engine;
using Application = Xamarin.Forms.Application;
using Device = CALBEREL.SoldeTor.Environment.Device;

namespace CALBEREL.SoldeTor.UI.Navigation
{
  public class NavigationManager : INavigationManager
  {
    /// <summary>
    /// Created once in the static constructor and exposed through Instance. Code that calls
    /// NavigationManager.Instance reaches this same object as `this`.
    /// </summary>
    private static readonly INavigationManager instance;
    /// <summary>
    /// Backing field for CurrentViewType. DisplayViewSoftphone reads it directly, without going
    /// through the property.
    /// </summary>
    private ViewTypes currentViewType;
    /// <summary>
    /// Backing field for CurrentViewTypeMain. It changes only when SetCurrentView receives a
    /// ViewBackground, ViewConnect or ViewMain.
    /// </summary>
    private ViewTypes currentViewTypeMain;
    /// <summary>
    /// The observable list behind the current navigation stack, obtained by reflection in
    /// ObserveNavigation. It is kept so the handler can be detached from it before a new list is
    /// observed.
    /// </summary>
    private ObservableCollection<Element> navigationStack;
    /// <summary>
    /// Set only by Start with the Active state and never cleared here. Until it is set,
    /// DisplayViewSoftphone returns without showing anything.
    /// </summary>
    private bool hasStartedActive;

    static NavigationManager()
    {
      NavigationManager.instance = new NavigationManager();
    }

    private NavigationManager()
    {
      // Unknown is what DisplayViewSoftphone treats as "no main page yet", so it replaces MainPage
      // instead of pushing a modal.
      this.currentViewType = ViewTypes.Unknown;
      this.currentViewTypeMain = ViewTypes.Unknown;
      // Stays null until the first ObserveNavigation call finds the private list.
      this.navigationStack = null;
      // The starting state is Connected. SetConnectionState ignores a request for a state equal to
      // the current one, so a first request for Connected does nothing.
      this.ConnectionState = ConnectionStates.Connected;
    }

    public static INavigationManager Instance
    {
      get => NavigationManager.instance;
    }

    public ConnectionStates ConnectionState { get; private set; }

    public Tabs CurrentTab
    {
      get
      {
        // Reads the selected tab of the main page, whose view model is cast to ViewModelMainTab.
        // Returns Unknown whenever the main root view is Background or Connect, or has not been
        // set.
        if (this.CurrentViewMain is ViewMain currentViewMain)
          return ((ViewModelMainTab) currentViewMain.SelectedTab).Id;
        return Tabs.Unknown;
      }
    }

    public Page CurrentView { get; private set; }

    public Page CurrentViewMain { get; private set; }

    public ViewTypes CurrentViewType
    {
      get => this.currentViewType;
      private set
      {
        // The message is sent only on a real change, and before the field is assigned. Because
        // MessagingCenter delivers synchronously, a subscriber that reads CurrentViewType inside
        // its handler still sees the old value; the new one arrives as the message argument.
        if (this.currentViewType != value)
          MessagingCenter.Send<INavigationManager, ViewTypes>(this, Messages.MESSAGE_VIEWTYPECHANGED, value);
        this.currentViewType = value;
      }
    }

    public ViewTypes CurrentViewTypeMain
    {
      get => this.currentViewTypeMain;
      private set
      {
        // The status bar style changes only when the main view type changes. Background and
        // Connect get Dark, Main gets Light, and any other value, such as Unknown, leaves the
        // style as it was.
        if (this.currentViewTypeMain != value)
        {
          switch (value)
          {
            case ViewTypes.Background:
            case ViewTypes.Connect:
              this.SetStatusBarStyle(StatusBarStyles.Dark);
              break;
            case ViewTypes.Main:
              this.SetStatusBarStyle(StatusBarStyles.Light);
              break;
          }
        }
        this.currentViewTypeMain = value;
      }
    }

    public bool IsDetailView
    {
      get
      {
        // Anything that is not a root view counts as a detail view, including Unknown. For
        // example, right after Start, before any page is recorded, this returns true.
        return this.CurrentViewType != ViewTypes.Background && this.CurrentViewType != ViewTypes.Connect && this.CurrentViewType != ViewTypes.Main;
      }
    }

    public bool IsModalView
    {
      get
      {
        // True only when the exact page object in CurrentView is in the modal stack. A page inside
        // a NavigationPage wrapper is matched because SetCurrentView stores the unwrapped page,
        // not the wrapper. Without navigation this returns false.
        INavigation navigation = this.Navigation;
        if (navigation == null)
          return false;
        foreach (Page page in (IEnumerable<Page>) navigation.ModalStack)
        {
          if (this.CurrentView == page)
            return true;
        }
        return false;
      }
    }

    private INavigation Navigation
    {
      get
      {
        // When the main page supplies its own navigation through IViewCustomNavigation, that
        // navigation is used for every push, pop and stack scan in this class.
        return Application.Current.MainPage is IViewCustomNavigation mainPage ? mainPage.CustomNavigation : Application.Current.MainPage.Navigation;
      }
    }

    private void ChatClose()
    {
      try
      {
        // Pops to the root, then re-initialises the tab on the UI synchronization context once the
        // pop finishes. Any exception thrown while starting this is discarded.
        NavigationManager.Instance.PopToRootAsync().ContinueWith(t => NavigationManager.Instance.InitTab(), TaskScheduler.FromCurrentSynchronizationContext());
      }
      catch
      {
      }
    }

    public Task<string> DisplayActionSheetAddPhoneNumber(string phoneNumber)
    {
      // The phone number is placed in the title through string.Format. The two buttons, new
      // contact and existing contact, come back as the chosen button text.
      return this.CurrentView.DisplayActionSheet(string.Format(Texts.ActionSheet_AddPhoneNumber_Title, phoneNumber), Texts.Cancel, null, new string[2]
      {
        Texts.ActionSheet_AddPhoneNumber_NewContact,
        Texts.ActionSheet_AddPhoneNumber_ExistingContact
      });
    }

    public Task<string> DisplayActionSheetAttachment()
    {
      List<string> buttons = new List<string>();
      // Buttons are added in a fixed order: shared image, clipboard, camera, and the picker always
      // last. For example, with no shared file, an image on the clipboard and no camera, the sheet
      // shows clipboard then picker.
      if (App.OpenedWithSharedFile != null && App.OpenedWithSharedFile.Type == SharedFileTypes.Image)
        buttons.Add(Texts.ActionSheet_Attachment_PhotoVideoShared);
      if (Clipboard.Instance.HasImages)
        buttons.Add(Texts.ActionSheet_Attachment_Clipboard);
      if (Device.Instance.CameraAvailable)
        buttons.Add(Texts.ActionSheet_Attachment_PhotoVideoTake);
      buttons.AddRange(new string[1]
      {
        Texts.ActionSheet_Attachment_PhotoVideoPick
      });
      return this.CurrentView.DisplayActionSheet(Texts.ActionSheet_Attachment_Title, Texts.Cancel, null, buttons.ToArray());
    }

    public Task<string> DisplayActionSheetChat(Conversation conversation)
    {
      List<string> buttons = new List<string>()
      {
        Texts.ViewChatDetails_Title
      };
      // && binds tighter than ||. Members is therefore offered when Flags is 0, or when bit 64 is
      // clear and the user is an active moderator. With Flags 0, bit 1 is clear, so the
      // setup-meeting button is not added.
      if (conversation.Flags == 0 || (conversation.Flags & 64) == 0 && conversation.IsActiveModerator)
      {
        buttons.Add(Texts.ViewMembers_Title);
        // Setup-meeting needs bit 1 set and not both bits 2 and 8. For example, Flags 3 (1 and 2
        // set, 8 clear) adds it; Flags 11 (1, 2 and 8 set) does not.
        if ((conversation.Flags & 1) == 1 && ((conversation.Flags & 2) != 2 || (conversation.Flags & 8) != 8))
          buttons.Add(Texts.ActionSheet_MoreGroupChat_SetupMeeting);
      }
      return this.CurrentView.DisplayActionSheet(Texts.More, Texts.Cancel, null, buttons.ToArray());
    }

    public Task<string> DisplayActionSheetGroupChat(Conversation conversation)
    {
      List<string> buttons = new List<string>()
      {
         (conversation.Flags & 2) == 2 ? Texts.ActionSheet_MoreMeeting_QuitMeeting : Texts.ActionSheet_MoreGroupChat_QuitGroupChat
      };
      // Uses the same flag test as DisplayActionSheetChat for setup-meeting, but here an active
      // moderator is always required. Flags 0 never qualifies because bit 1 is clear.
      if (conversation.IsActiveModerator && (conversation.Flags & 64) == 0 && ((conversation.Flags & 1) == 1 && ((conversation.Flags & 2) != 2 || (conversation.Flags & 8) != 8)))
        buttons.Add(Texts.ActionSheet_MoreGroupChat_SetupMeeting);
      return this.CurrentView.DisplayActionSheet(Texts.More, Texts.Cancel, null, buttons.ToArray());
    }

    public Task<string> DisplayActionSheetJournalItem()
    {
      List<string> buttons = new List<string>()
      {
        Texts.Trash
      };
      // The new-chat entry is inserted at index 0 so it appears above Trash. Both the license list
      // and the feature list must contain Chat.
      if (App.ModelLicenses.Contains(ModelFeatures.Chat) && App.ModelFeatures.Contains(ModelFeatures.Chat))
        buttons.Insert(0, Texts.ActionSheet_MoreJournalItem_NewChat);
      return this.CurrentView.DisplayActionSheet(Texts.More, Texts.Cancel, null, buttons.ToArray());
    }

    public Task<string> DisplayActionSheetMeeting(Meeting meeting)
    {
      List<string> buttons = new List<string>();
      // A non-moderator gets Leave only. An active moderator gets Leave and Quit when more than
      // one moderator is active, and Quit only when they are the sole active moderator. Because
      // each test needs its own condition, the sheet is never empty.
      if (!meeting.IsActiveModerator || meeting.NumberOfActiveModerators > 1)
        buttons.Add(Texts.ActionSheet_MoreMeeting_LeaveMeeting);
      if (meeting.IsActiveModerator)
        buttons.Add(Texts.ActionSheet_MoreMeeting_QuitMeeting);
      return this.CurrentView.DisplayActionSheet(Texts.More, Texts.Cancel, null, buttons.ToArray());
    }

    public Task<string> DisplayActionSheetShareActionsImage()
    {
      return this.CurrentView.DisplayActionSheet(Texts.More, Texts.Cancel, null, new string[3]
      {
        Texts.ActionSheet_MoreShareAction_Copy,
        Texts.ActionSheet_MoreShareAction_Save,
        Texts.ActionSheet_MoreShareAction_Share
      });
    }

    public Task<string> DisplayActionSheetShareActionsText()
    {
      return this.CurrentView.DisplayActionSheet(Texts.More, Texts.Cancel, null, new string[2]
      {
        Texts.ActionSheet_MoreShareAction_Copy,
        Texts.ActionSheet_MoreShareAction_Share
      });
    }

    public Task DisplayAlert(string title, string message, string cancel)
    {
      // Both alert overloads go through the main root page, while the action sheets use
      // CurrentView.
      return this.CurrentViewMain.DisplayAlert(title, message, cancel);
    }

    public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
    {
      return this.CurrentViewMain.DisplayAlert(title, message, accept, cancel);
    }

    public void DisplayViewBackground()
    {
      // The page is rebuilt only when the main view is not already the background. The soft-input
      // mode below is applied on every call.
      if (this.CurrentViewTypeMain != ViewTypes.Background)
      {
        // Keep the outgoing main page so it can be unloaded after SetCurrentView has replaced
        // CurrentViewMain.
        Page currentViewMain = this.CurrentViewMain;
        this.SetCurrentView(NavigationManager.GetBackgroundPage());
        this.RaiseOnUnload(currentViewMain);
        NavigationPage navigationPage;
        // The background page is wrapped in a new NavigationPage that becomes the app's main page.
        // This drops whatever stack existed before.
        Application.Current.MainPage = navigationPage = new NavigationPage(this.CurrentView);
        navigationPage.BackgroundColor = Colors.PageBackground;
        navigationPage.BarBackgroundColor = Colors.BarBackground;
        navigationPage.BarTextColor = Colors.BarText;
        // Must run after MainPage is replaced, because the Navigation property reads the
        // navigation of the new main page.
        this.ObserveNavigation();
        // Posted to the main thread, so OnShown runs after this method returns.
        this.RaiseOnShown(CurrentView);
      }
      // Pan shifts the page up when the keyboard opens, rather than resizing it. DisplayViewMain
      // sets Resize instead.
      IPlatformElementConfiguration<Xamarin.Forms.PlatformConfiguration.Android, Application> platformConfiguration = Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>();
      if (platformConfiguration != null)
        platformConfiguration.UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Pan);
    }

    public Task DisplayViewChat(string chatId, bool fromMeeting = false)
    {
      // Each DisplayView method that pushes a page first returns a completed task if a page of the
      // same type is already current, so a repeated tap does not stack duplicates.
      if (NavigationManager.Instance.CurrentViewType == ViewTypes.Chat)
        return Task.FromResult<bool>(true);
      try
      {
        // SetCurrentView runs before the push, so CurrentViewType already names the new page while
        // the push animates. Pops and stack events later move it back.
        this.SetCurrentView(new ViewChat()
        {
          ChatId = chatId,
          FromMeeting = fromMeeting
        });
        return this.Navigation.PushAsync(this.CurrentView);
      }
      catch (Exception ex)
      {
        // Errors while building or pushing are logged and swallowed, and the caller gets an
        // already completed task.
        LogUncategorized.Instance.Write(() => "NavigationManager.DisplayViewChat", ex);
      }
      return Task.FromResult<bool>(true);
    }

    /// <summary>
    /// Same as the other overload, but also passes a conference identifier to the chat page.
    /// </summary>
    public Task DisplayViewChat(string chatId, string conferenceDbGuid, bool fromMeeting = false)
    {
      if (NavigationManager.Instance.CurrentViewType == ViewTypes.Chat)
        return Task.FromResult<bool>(true);
      try
      {
        this.SetCurrentView(new ViewChat()
        {
          ChatId = chatId,
          ConferenceDbGuid = conferenceDbGuid,
          FromMeeting = fromMeeting
        });
        return this.Navigation.PushAsync(this.CurrentView);
      }
      catch (Exception ex)
      {
        LogUncategorized.Instance.Write(() => "NavigationManager.DisplayViewChat", ex);
      }
      return Task.FromResult<bool>(true);
    }

    public Task DisplayViewChatAttachment(string attachmentId)
    {
      if (NavigationManager.Instance.CurrentViewType == ViewTypes.ChatAttachment)
        return Task.FromResult<bool>(true);
      try
      {
        this.SetCurrentView(new ViewChatAttachment()
        {
          AttachmentId = attachmentId
        });
        return this.Navigation.PushAsync(this.CurrentView);
      }
      catch (Exception ex)
      {
        LogUncategorized.Instance.Write(() => "NavigationManager.DisplayViewChatAttachment", ex);
      }
      return Task.FromResult<bool>(true);
    }

    public Task DisplayViewChatAttachmentAddPhotoVideo(string chatId, Stream imageStream)
    {
      if (NavigationManager.Instance.CurrentViewType == ViewTypes.ChatAttachmentAddPhotoVideo)
        return Task.FromResult<bool>(true);
      try
      {
        this.SetCurrentView(new ViewChatAttachmentAddPhotoVideo()
        {
          ChatId = chatId,
          ImageStream = imageStream
        });
        // The push waits for the fixed delay and then runs on the UI context. The returned task
        // completes when that continuation has started the push, not when the push animation ends.
        return Task.Delay(Base.UI.DELAY_VIEW).ContinueWith<Task>(t => this.Navigation.PushAsync(this.CurrentView), TaskScheduler.FromCurrentSynchronizationContext());
      }
      catch (Exception ex)
      {
        LogUncategorized.Instance.Write(() => "NavigationManager.DisplayViewChatAttachmentAddPhotoVideo", ex);
      }
      return Task.FromResult<bool>(true);
    }

    public Task DisplayViewChatDetails()
    {
      if (NavigationManager.Instance.CurrentViewType == ViewTypes.ChatDetails)
        return Task.FromResult<bool>(true);
      try
      {
        this.SetCurrentView(new ViewChatDetails());
        return this.Navigation.PushAsync(this.CurrentView);
      }
      catch (Exception ex)
      {
        LogUncategorized.Instance.Write(() => "NavigationManager.DisplayViewChatDetails", ex);
      }
      return Task.FromResult<bool>(true);
    }

    public void DisplayViewConnect(
      bool authenticateOnAppearing = true,
      TimeSpan? authenticateDelay = null,
      Exception exception = null,
      FRWCredentialsValidationResult validationResult = FRWCredentialsValidationResult.Ok)
    {
      if (this.CurrentViewTypeMain == ViewTypes.Connect)
      {
        // When the main view is already Connect, the page is updated in place, but only if it is
        // also the current view. If another page is shown above it, only the soft-input mode is
        // set.
        if (this.CurrentViewType == ViewTypes.Connect)
        {
          ((ViewConnect) this.CurrentView).AuthenticateOnAppearing = authenticateOnAppearing;
          ((ViewConnect) this.CurrentView).AuthenticateDelay = authenticateDelay;
          ((ViewConnect) this.CurrentView).Exception = exception;
          ((ViewConnect) this.CurrentView).ValidationResult = validationResult;
          ((ViewConnect) this.CurrentView).Update();
        }
      }
      else
      {
        // Same replacement sequence as DisplayViewBackground: record the new page, unload the old
        // main page, install a fresh NavigationPage, watch its stack, raise OnShown.
        Page currentViewMain = this.CurrentViewMain;
        this.SetCurrentView(NavigationManager.GetConnectPage(authenticateOnAppearing, authenticateDelay, exception, validationResult));
        this.RaiseOnUnload(currentViewMain);
        NavigationPage navigationPage;
        Application.Current.MainPage = navigationPage = new NavigationPage(this.CurrentView);
        navigationPage.BackgroundColor = Colors.PageBackground;
        navigationPage.BarBackgroundColor = Colors.BarBackground;
        navigationPage.BarTextColor = Colors.BarText;
        this.ObserveNavigation();
        this.RaiseOnShown(CurrentView);
      }
      IPlatformElementConfiguration<Xamarin.Forms.PlatformConfiguration.Android, Application> platformConfiguration = Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>();
      if (platformConfiguration == null)
        return;
      platformConfiguration.UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Pan);
    }

    public Task DisplayViewContact(string contactId, bool fromChat = false)
    {
      if (NavigationManager.Instance.CurrentViewType == ViewTypes.Contact)
        return Task.FromResult<bool>(true);
      try
      {
        this.SetCurrentView(new ViewContact()
        {
          ContactId = contactId,
          FromChat = fromChat
        });
        return this.Navigation.PushAsync(this.CurrentView);
      }
      catch (Exception ex)
      {
        LogUncategorized.Instance.Write(() => "NavigationManager.DisplayViewContact", ex);
      }
      return Task.FromResult<bool>(true);
    }

    public Task DisplayViewEasterEgg()
    {
      if (this.CurrentViewType == ViewTypes.EasterEgg)
        return Task.FromResult<bool>(true);
      try
      {
        // If the current page is modal, the page is pushed modally so it appears above the modal
        // instead of behind it.
        if (this.IsModalView)
        {
          this.SetCurrentView(NavigationManager.GetEasterEggPage());
          return this.Navigation.PushModalAsync(this.CurrentView);
        }
        this.SetCurrentView(NavigationManager.GetEasterEggPage());
        return this.Navigation.PushAsync(this.CurrentView);
      }
      catch (Exception ex)
      {
        LogUncategorized.Instance.Write(() => "NavigationManager.DisplayViewEasterEgg", ex);
      }
      return Task.FromResult<bool>(true);
    }

    public Task DisplayViewInfoCallAnnouncement()
    {
      if (NavigationManager.Instance.CurrentViewType == ViewTypes.InfoCallAnnouncement)
        return Task.FromResult<bool>(true);
      try
      {
        this.SetCurrentView(new ViewInfoCallAnnouncement());
        // Shown modally after the fixed delay, on the UI context.
        return Task.Delay(Base.UI.DELAY_VIEW).ContinueWith<Task>(t => this.Navigation.PushModalAsync(this.CurrentView), TaskScheduler.FromCurrentSynchronizationContext());
      }
      catch (Exception ex)
      {
        LogUncategorized.Instance.Write(() => "NavigationManager.DisplayViewInfoCallAnnouncement", ex);
      }
      return Task.FromResult<bool>(true);
    }

    public Task DisplayViewJournalItem(string journalItemId)
    {
      if (NavigationManager.Instance.CurrentViewType == ViewTypes.JournalItem)
        return Task.FromResult<bool>(true);
      try
      {
        this.SetCurrentView(new ViewJournalItem()
        {
          JournalItemId = journalItemId
        });
        return this.Navigation.PushAsync(this.CurrentView);
      }
      catch (Exception ex)
      {
        LogUncategorized.Instance.Write(() => "NavigationManager.DisplayViewJournalItem", ex);
      }
      return Task.FromResult<bool>(true);
    }

    public Task DisplayViewJournalItemMessageFax(string journalItemId)
    {
      if (NavigationManager.Instance.CurrentViewType == ViewTypes.JournalItemMessageFax)
        return Task.FromResult<bool>(true);
      try
      {
        this.SetCurrentView(new ViewJournalItemMessageFax()
        {
          JournalItemId = journalItemId
        });
        return this.Navigation.PushAsync(this.CurrentView);
      }
      catch (Exception ex)
      {
        LogUncategorized.Instance.Write(() => "NavigationManager.DisplayViewJournalItemMessageFax", ex);
      }
      return Task.FromResult<bool>(true);
    }

    public Task DisplayViewLogging()
    {
      if (NavigationManager.Instance.CurrentViewType == ViewTypes.Logging)
        return Task.FromResult<bool>(true);
      try
      {
        // Chooses the modal variant of the logging page when the current page is modal.
        // SetCurrentView maps both variants to Logging.
        if (this.IsModalView)
        {
          this.SetCurrentView(new ViewLoggingModal());
          return this.Navigation.PushModalAsync(this.CurrentView);
        }
        this.SetCurrentView(new ViewLogging());
        return this.Navigation.PushAsync(this.CurrentView);
      }
      catch (Exception ex)
      {
        LogUncategorized.Instance.Write(() => "NavigationManager.DisplayViewLogging", ex);
      }
      return Task.FromResult<bool>(true);
    }

    public Task DisplayViewConnectionTest()
    {
      if (this.CurrentViewType == ViewTypes.ConnectionTest)
        return Task.FromResult<bool>(true);
      try
      {
        this.SetCurrentView(new ViewConnectionTest());
        return this.Navigation.PushAsync(this.CurrentView);
      }
      catch (Exception ex)
      {
        LogUncategorized.Instance.Write(() => "NavigationManager.DisplayViewConnectionTest", ex);
      }
      return Task.FromResult<bool>(true);
    }

    public Task DisplayViewLogin(Exception exception)
    {
      if (NavigationManager.Instance.CurrentViewType == ViewTypes.Login)
        return Task.FromResult<bool>(true);
      try
      {
        this.SetCurrentView(new ViewLogin()
        {
          Exception = exception
        });
        // Both login overloads push the login page modally without animation after the fixed
        // delay. One carries an exception, the other a validation result.
        return Task.Delay(Base.UI.DELAY_VIEW).ContinueWith<Task>(t => this.Navigation.PushModalAsync(this.CurrentView, false), TaskScheduler.FromCurrentSynchronizationContext());
      }
      catch (Exception ex)
      {
        LogUncategorized.Instance.Write(() => "NavigationManager.DisplayViewLogin (Exception)", ex);
      }
      return Task.FromResult<bool>(true);
    }

    public Task DisplayViewLogin(FRWCredentialsValidationResult validationResult)
    {
      if (NavigationManager.Instance.CurrentViewType == ViewTypes.Login)
        return Task.FromResult<bool>(true);
      try
      {
        this.SetCurrentView(new ViewLogin()
        {
          ValidationResult = validationResult
        });
        return Task.Delay(Base.UI.DELAY_VIEW).ContinueWith<Task>(t => this.Navigation.PushModalAsync(this.CurrentView, false), TaskScheduler.FromCurrentSynchronizationContext());
      }
      catch (Exception ex)
      {
        LogUncategorized.Instance.Write(() => "NavigationManager.DisplayViewLogin (FRWCredentialsValidationResult)", ex);
      }
      return Task.FromResult<bool>(true);
    }

    public Task DisplayViewLoginScan()
    {
      if (NavigationManager.Instance.CurrentViewType == ViewTypes.LoginScan)
        return Task.FromResult<bool>(true);
      try
      {
        this.SetCurrentView(new ViewLoginScan()
        {
          DisplayButtonCancel = true
        });
        // Pushed modally at once, with its cancel button shown.
        return this.Navigation.PushModalAsync(this.CurrentView);
      }
      catch (Exception ex)
      {
        LogUncategorized.Instance.Write(() => "NavigationManager.DisplayViewLoginScan", ex);
      }
      return Task.FromResult<bool>(true);
    }

    public void DisplayViewMain()
    {
      IPlatformElementConfiguration<Xamarin.Forms.PlatformConfiguration.Android, Application> platformConfiguration;
      if (this.CurrentViewTypeMain == ViewTypes.Main)
      {
        // When Main is already the root, the first chat page found (modal stack first, then
        // navigation stack) is checked on the server. If the chat still exists, only the tab is
        // selected; if not, or if the check fails, the stack is popped to root before InitTab
        // runs.
        List<ViewChat> existingViews = this.GetExistingViews<ViewChat>();
        if (existingViews.Any<ViewChat>())
          ChatsManager.Instance.ChatExists(existingViews[0].ChatId, chatExistsResponse =>
          {
            if (chatExistsResponse.ChatExists)
              NavigationManager.Instance.InitTab(false);
            else
              this.ChatClose();
          }, exception => this.ChatClose());
        else
          NavigationManager.Instance.InitTab();
      }
      else
      {
        Page currentViewMain = this.CurrentViewMain;
        // Unlike the background and connect views, the main page becomes MainPage directly,
        // without a NavigationPage wrapper.
        this.SetCurrentView(new ViewMain());
        this.RaiseOnUnload(currentViewMain);
        Application.Current.MainPage = this.CurrentView;
        this.ObserveNavigation();
        this.RaiseOnShown(CurrentView);
      }
      if ((platformConfiguration = Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>()) == null)
        return;
      // Resize shrinks the page to make room for the keyboard. The Background and Connect views
      // use Pan.
      platformConfiguration.UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);
    }

    public Task DisplayViewMeeting(string meetingId)
    {
      if (NavigationManager.Instance.CurrentViewType == ViewTypes.Meeting)
        return Task.FromResult<bool>(true);
      try
      {
        this.SetCurrentView(new ViewMeeting()
        {
          MeetingId = meetingId
        });
        return this.Navigation.PushAsync(this.CurrentView);
      }
      catch (Exception ex)
      {
        LogUncategorized.Instance.Write(() => "NavigationManager.DisplayViewMeeting", ex);
      }
      return Task.FromResult<bool>(true);
    }

    public Task DisplayViewMembers(ViewTypes viewType = ViewTypes.Unknown, Tabs tab = Tabs.Unknown)
    {
      if (NavigationManager.Instance.CurrentViewType == ViewTypes.Members)
        return Task.FromResult<bool>(true);
      try
      {
        // The view type and tab default to Unknown. They are handed to the members page as given.
        this.SetCurrentView(new ViewMembers()
        {
          ViewType = viewType,
          Tab = tab
        });
        return this.Navigation.PushAsync(this.CurrentView);
      }
      catch (Exception ex)
      {
        LogUncategorized.Instance.Write(() => "NavigationManager.DisplayViewMembers", ex);
      }
      return Task.FromResult<bool>(true);
    }

    public Task DisplayViewPresence(bool displayPatterns = false)
    {
      if (NavigationManager.Instance.CurrentViewType == ViewTypes.Presence)
        return Task.FromResult<bool>(true);
      try
      {
        this.SetCurrentView(new ViewPresence()
        {
          DisplayPatterns = displayPatterns
        });
        return this.Navigation.PushAsync(this.CurrentView);
      }
      catch (Exception ex)
      {
        LogUncategorized.Instance.Write(() => "NavigationManager.DisplayViewPresence", ex);
      }
      return Task.FromResult<bool>(true);
    }

    public Task DisplayViewCallForwarding()
    {
      if (NavigationManager.Instance.CurrentViewType == ViewTypes.CallForwarding)
        return Task.FromResult<bool>(true);
      try
      {
        this.SetCurrentView(new ViewCallForwarding());
        return this.Navigation.PushAsync(this.CurrentView);
      }
      catch (Exception ex)
      {
        LogUncategorized.Instance.Write(() => "NavigationManager.DisplayViewCallForwarding", ex);
      }
      return Task.FromResult<bool>(true);
    }

    public Task DisplayViewConsultation(Relayers relayer)
    {
      if (NavigationManager.Instance.CurrentViewType == ViewTypes.Consultation)
        return Task.FromResult<bool>(true);
      try
      {
        // The relayer is set on the page's view model, which must be a ViewModelConsultation,
        // before the page becomes current.
        ViewConsultation viewConsultation = new ViewConsultation();
        ((ViewModelConsultation) viewConsultation.BindingContext).Relayer = relayer;
        this.SetCurrentView(viewConsultation);
        IPlatformElementConfiguration<Xamarin.Forms.PlatformConfiguration.Android, Application> platformConfiguration = Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>();
        if (platformConfiguration != null)
          platformConfiguration.UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Pan);
        // The modal pushed is a NavigationPage wrapper. CurrentView stays the inner page, and
        // SetCurrentView unwraps NavigationPage, so later modal-pop handling records the same
        // inner page again.
        return this.PushCurrentViewAsSoftphoneModal();
      }
      catch (Exception ex)
      {
        LogUncategorized.Instance.Write(() => "NavigationManager.DisplayViewConsultation", ex);
      }
      return Task.FromResult<bool>(true);
    }

    public Task DisplayViewConsultationContactDetail(Relayers relayer)
    {
      if (NavigationManager.Instance.CurrentViewType == ViewTypes.ConsultationContactDetail)
        return Task.FromResult<bool>(true);
      try
      {
        ViewConsultationContactDetail contactDetail = new ViewConsultationContactDetail();
        ((ViewModelConsultationContactDetail) contactDetail.BindingContext).Relayer = relayer;
        this.SetCurrentView(contactDetail);
        return this.PushCurrentViewAsSoftphoneModal();
      }
      catch (Exception ex)
      {
        LogUncategorized.Instance.Write(() => "NavigationManager.DisplayViewConsultationContactDetail", ex);
      }
      return Task.FromResult<bool>(true);
    }

    public Task PushCurrentViewAsSoftphoneModal(bool animated = true)
    {
      // Wraps the current page in a NavigationPage with softphone colours, so the modal gets its
      // own bar and can push further pages.
      NavigationPage element = new NavigationPage(this.CurrentView)
      {
        BackgroundColor = Colors.SoftPhoneBackground,
        BarBackgroundColor = Colors.SoftPhoneBackground,
        BarTextColor = Colors.SoftphoneInfoColor
      };
      return this.Navigation.PushModalAsync(element, animated);
    }

    public Task DisplayViewReminder(
      string reminderId,
      string contactId = null,
      string phoneNumber = null,
      string journalItemId = null)
    {
      if (this.CurrentViewType == ViewTypes.Reminder)
        return Task.FromResult<bool>(true);
      try
      {
        this.SetCurrentView(new ViewReminder()
        {
          ReminderId = reminderId,
          ContactId = contactId,
          PhoneNumber = phoneNumber,
          JournalItemId = journalItemId
        });
        return this.Navigation.PushAsync(this.CurrentView);
      }
      catch (Exception ex)
      {
        LogUncategorized.Instance.Write(() => "NavigationManager.DisplayViewReminder", ex);
      }
      return Task.FromResult<bool>(true);
    }

    public Task DisplayViewSettings()
    {
      if (NavigationManager.Instance.CurrentViewType == ViewTypes.Settings)
        return Task.FromResult<bool>(true);
      try
      {
        NavigationManager.Instance.HidePastePhoneNumber();
        this.SetCurrentView(new ViewSettings());
        return this.Navigation.PushAsync(this.CurrentView);
      }
      catch (Exception ex)
      {
        LogUncategorized.Instance.Write(() => "NavigationManager.DisplayViewSettings", ex);
      }
      return Task.FromResult<bool>(true);
    }

    public Task DisplayViewSettingsDiagnostic()
    {
      if (NavigationManager.Instance.CurrentViewType == ViewTypes.SettingsDiagnostic)
        return Task.FromResult<bool>(true);
      try
      {
        if (this.IsModalView)
        {
          this.SetCurrentView(new ViewSettingsDiagnosticModal());
          return this.Navigation.PushModalAsync(this.CurrentView);
        }
        this.SetCurrentView(new ViewSettingsDiagnostic());
        return this.Navigation.PushAsync(this.CurrentView);
      }
      catch (Exception ex)
      {
        LogUncategorized.Instance.Write(() => "NavigationManager.DisplayViewSettingsDiagnostic", ex);
      }
      return Task.FromResult<bool>(true);
    }

    public Task DisplayViewSoftphone(bool animated = true)
    {
      global::SoldeTor.Softphone.Core.Logging.LogSoftphone.Instance.Info2("");
      // Does nothing until Start has run with the Active state.
      if (!this.hasStartedActive)
      {
        global::SoldeTor.Softphone.Core.Logging.LogSoftphone.Instance.Info2("The app is not in foreground yet. Do nothing.");
        return Task.FromResult<bool>(true);
      }
      if (NavigationManager.Instance.CurrentViewType == ViewTypes.Softphone)
        return Task.FromResult<bool>(true);
      try
      {
        // Reads the backing field. With no page yet recorded, or with the background as current
        // view, the softphone becomes MainPage directly instead of a modal.
        bool replaceMainPage = this.currentViewType == ViewTypes.Unknown || this.currentViewType == ViewTypes.Background;
        // The paste hint on the dial pad is hidden only when the softphone goes over existing
        // pages.
        if (!replaceMainPage)
          NavigationManager.Instance.HidePastePhoneNumber();
        global::SoldeTor.Softphone.Core.Logging.LogSoftphone.Instance.Info2("Set Current View to Softphone.");
        this.SetCurrentView(new ViewSoftphoneCall());
        if (replaceMainPage)
        {
          global::SoldeTor.Softphone.Core.Logging.LogSoftphone.Instance.Info2("Set Main page to Softphone.");
          // In this branch no navigation observing or OnShown is raised here, and a completed task
          // is returned.
          Application.Current.MainPage = this.CurrentView;
        }
        else
        {
          global::SoldeTor.Softphone.Core.Logging.LogSoftphone.Instance.Info2(string.Format("Push Modal Softphone. MainPage:{0}", Application.Current.MainPage));
          return this.PushCurrentViewAsSoftphoneModal(animated);
        }
      }
      catch (Exception ex)
      {
        LogUncategorized.Instance.Write(() => "NavigationManager.DisplayViewSoftphone", ex);
      }
      return Task.FromResult<bool>(true);
    }

    public Task DisplayViewDeveloperSettings()
    {
      if (NavigationManager.Instance.CurrentViewType == ViewTypes.DeveloperSettings)
        return Task.FromResult<bool>(true);
      try
      {
        NavigationManager.Instance.HidePastePhoneNumber();
        // The developer settings page gets the call service's dependencies at construction.
        this.SetCurrentView(new ViewDeveloperSettings(CallService.Instance.Dependencies));
        return this.Navigation.PushAsync(this.CurrentView);
      }
      catch (Exception ex)
      {
        LogUncategorized.Instance.Write(() => "NavigationManager.DisplayViewDeveloperSettings", ex);
      }
      return Task.FromResult<bool>(true);
    }

    public Task DisplayViewSearchContacts()
    {
      if (NavigationManager.Instance.CurrentViewType == ViewTypes.ViewSearchContacts)
        return Task.FromResult<bool>(true);
      try
      {
        this.SetCurrentView(new ViewSearchContacts());
        return this.Navigation.PushAsync(this.CurrentView);
      }
      catch (Exception ex)
      {
        LogUncategorized.Instance.Write(() => "NavigationManager.DisplayViewSearchContacts", ex);
      }
      return Task.FromResult<bool>(true);
    }

    public void EvaluateJavascript(string functionName)
    {
      // All overloads end in one of two methods. Those without a page go to the tab-based one with
      // Tabs.All by default; those with a page go to the page-based one.
      this.EvaluateJavascript(functionName, null, Tabs.All);
    }

    public void EvaluateJavascript(string functionName, Page page)
    {
      this.EvaluateJavascript(functionName, null, page);
    }

    public void EvaluateJavascript(string functionName, string[] args, Page page, bool force = false)
    {
      // Pages that do not host web views are skipped. Otherwise every web view on the page gets
      // the call, whatever the tabs argument.
      if (!(page is IViewWebView viewWebView))
        return;
      foreach (WebViewUI webView in viewWebView.WebViews)
        webView.WebView.EvaluateJavascript(functionName, args, force);
    }

    public void EvaluateJavascript(string functionName, Tabs tabs)
    {
      this.EvaluateJavascript(functionName, null, tabs);
    }

    public void EvaluateJavascript(string functionName, string[] args)
    {
      this.EvaluateJavascript(functionName, args, Tabs.All);
    }

    public void EvaluateJavascript(string functionName, string[] args, Tabs tabs, bool force = false)
    {
      INavigation navigation = this.Navigation;
      if (navigation == null)
        return;
      // Walks the modal stack first, then the navigation stack. Pages that are not tabbed get the
      // call on all their web views.
      foreach (Page page in navigation.ModalStack.Concat<Page>(navigation.NavigationStack))
      {
        if (!(page is Xamarin.Forms.TabbedPage tabbedPage))
        {
          this.EvaluateJavascript(functionName, args, page, force);
        }
        else
        {
          // Every child of a tabbed page must be a ViewMainTabPage, otherwise Cast throws.
          foreach (ViewMainTabPage viewMainTabPage in tabbedPage.Children.Cast<ViewMainTabPage>())
          {
            foreach (WebViewUI childTab in viewMainTabPage.ChildTabs)
            {
              // Tabs is a bit mask. A child tab is called when its Id shares a bit with it; for
              // example, Chats | Contacts reaches the Chats and Contacts tabs and skips Home.
              if ((tabs & childTab.Model.Id) != 0)
                childTab.WebView.EvaluateJavascript(functionName, args, force);
            }
          }
        }
      }
    }

    public async Task RequestForCallerIdPermissionIfNecessary()
    {
      try
      {
        // First refreshes the call-announcement status, then decides in the continuation. The
        // outer await ends once the continuation has started; the inner async work goes on after
        // it.
        await Device.Instance.GetCallAnnouncementStatusAsync().ContinueWith<Task>(async authorizationStatusTask =>
        {
          if (this.BasedOnPlatformShouldDisplayConfirmation() && VersionInformation.Instance.CheckServiceVersion(ServiceVersions.CallAnnouncement) && !CALBEREL.SoldeTor.Settings.Settings.HideInfoCallAnnouoncement)
          {
            // Contacts permission is requested, and awaited, before the info page is shown.
            await PermissionManager.Instance.RequestPermissionAsync(GarveNixPermission.ReadContacts, true, "");
            await Xamarin.Forms.Device.InvokeOnMainThreadAsync(this.DisplayViewInfoCallAnnouncement);
            // Set after showing the page, so the info is offered once; later calls find the
            // setting true and skip it.
            CALBEREL.SoldeTor.Settings.Settings.HideInfoCallAnnouoncement = true;
          }
        });
      }
      catch (Exception ex)
      {
        LogUncategorized.Instance.Write(() => "NavigationManager.RequestForCallerIdPermission", ex);
      }
    }

    private bool BasedOnPlatformShouldDisplayConfirmation()
    {
      bool shouldDisplayConfirmation = false;
      // On iOS with an SDK above 9, the prompt is needed when call announcement is not authorized.
      if (Xamarin.Forms.Device.RuntimePlatform.Equals("iOS") && VersionInformation.Instance.VersionSdk > 9 && Device.Instance.CallAnnouncement != AuthorizationStatus.Authorized)
      {
        shouldDisplayConfirmation = true;
      }
      else
      {
        // Platforms other than iOS and Android always get false. iOS at SDK 9 or below also ends
        // here with false.
        if (!Xamarin.Forms.Device.RuntimePlatform.Equals("Android"))
          return shouldDisplayConfirmation;
        // && binds tighter than ||. On Android the prompt is needed if call announcement is
        // unauthorized, or if the SDK is at least Pie and call-log access is unauthorized, or if
        // phone-state access is unauthorized.
        if (Device.Instance.CallAnnouncement != AuthorizationStatus.Authorized || VersionInformation.Instance.VersionSdk >= VersionInformation.Instance.VersionSdkPie && Device.Instance.ReadCallLog != AuthorizationStatus.Authorized || Device.Instance.ReadPhoneState != AuthorizationStatus.Authorized)
          shouldDisplayConfirmation = true;
      }
      return shouldDisplayConfirmation;
    }

    public List<T> GetExistingViews<T>() where T : Page
    {
      // Returns the modal pages first, then the navigation stack, in stack order. Subclasses of T
      // match too. Without navigation the list is empty.
      List<T> views = new List<T>();
      INavigation navigation = this.Navigation;
      if (navigation == null)
        return views;
      foreach (Page page in navigation.ModalStack.Concat<Page>(navigation.NavigationStack))
      {
        if (page is T view)
          views.Add(view);
      }
      return views;
    }

    public void HideKeyboard()
    {
      MessagingCenter.Send<INavigationManager>(this, "HideKeyboard");
    }

    public void HideListActions()
    {
      // The newest service version is checked first and picks the script function. Each variant
      // goes to the same six list tabs.
      if (VersionInformation.Instance.CheckServiceVersion(ServiceVersions.ChatSessionId))
      {
        this.EvaluateJavascript("$.app.list._hideAllActions", Tabs.Chats | Tabs.Contacts | Tabs.JournalItems | Tabs.Meetings | Tabs.Reminders | Tabs.Agenda);
      }
      else if (VersionInformation.Instance.CheckServiceVersion(ServiceVersions.ClearActions))
      {
        this.EvaluateJavascript("$.app.list._clearActions", Tabs.Chats | Tabs.Contacts | Tabs.JournalItems | Tabs.Meetings | Tabs.Reminders | Tabs.Agenda);
      }
      else
      {
        this.EvaluateJavascript("$.app.list._clearAction", Tabs.Chats | Tabs.Contacts | Tabs.JournalItems | Tabs.Meetings | Tabs.Reminders | Tabs.Agenda);
      }
    }

    public void HidePastePhoneNumber()
    {
      global::SoldeTor.Softphone.Core.Logging.LogSoftphone.Instance.Info2("");
      // Only sent when the service supports ChatSessionId, and only to the Home tab, with "true"
      // as its argument.
      if (!VersionInformation.Instance.CheckServiceVersion(ServiceVersions.ChatSessionId))
        return;
      this.EvaluateJavascript("$.app.dialpad._paste_hide", new string[1]
      {
        "true"
      }, Tabs.Home);
    }

    public void InitTab(bool handlePushNotificationOrInitialViewFromAppLaunch = true)
    {
      // Launch state is read from App once, so the continuations below use these snapshots rather
      // than later values.
      Tabs initialTab = App.InitialTab;
      string initialView = App.InitialView;
      PNMessageTypes tabMessageType = App.OpenedWithPushNotificationMessageType;
      string tabMessageId = App.OpenedWithPushNotificationMessageId;
      LogPushNotifications.Instance.Write(() => string.Format("NavigationManager.InitTab: handlePushNotificationOrInitialViewFromAppLaunch = [{0}], ", handlePushNotificationOrInitialViewFromAppLaunch) + string.Format("initialTab = [{0}], ", initialTab) + "initialView = [" + (initialView ?? "NULL") + "], " + string.Format("openedWithPushNotificationMessageType = [{0}], ", tabMessageType) + "openedWithPushNotificationMessageId = [" + (tabMessageId ?? "NULL") + "].");
      // Logged first, then nothing happens when no initial tab is known.
      if (initialTab == Tabs.Unknown)
        return;
      if (!handlePushNotificationOrInitialViewFromAppLaunch)
      {
        LogPushNotifications.Instance.Write(() => string.Format("NavigationManager.InitTab: selecting tab [{0}] without data.", initialTab));
        this.SelectTab(initialTab);
      }
      else if (tabMessageType != PNMessageTypes.Unknown)
      {
        LogPushNotifications.Instance.Write(() => string.Format("NavigationManager.InitTab: selecting tab [{0}] with data ", initialTab) + "(push notification message identifier) [" + (tabMessageId ?? "NULL") + "].");
        // Pops back to the root page first, then selects the tab with the notification message id
        // on the UI context.
        this.PopToRootAsync().ContinueWith(t => this.SelectTab(initialTab, tabMessageId), TaskScheduler.FromCurrentSynchronizationContext());
      }
      else if (!string.IsNullOrEmpty(initialView))
      {
        LogPushNotifications.Instance.Write(() => string.Format("NavigationManager.InitTab: selecting tab [{0}] with data (initial view) [{1}].", initialTab, initialView ?? "NULL"));
        // Only an initial view of "Presence" is acted on, and only when the presence page is not
        // already current. Any other non-empty value does nothing.
        if (!(initialView == "Presence") || this.CurrentViewType == ViewTypes.Presence)
          return;
        // The tab receives "DisplayViewPresence" as its data after the stack is back at its root.
        this.PopToRootAsync().ContinueWith(t => this.SelectTab(initialTab, "DisplayViewPresence"), TaskScheduler.FromCurrentSynchronizationContext());
      }
      else
      {
        LogPushNotifications.Instance.Write(() => string.Format("NavigationManager.InitTab: selecting tab [{0}] without data.", initialTab));
        this.SelectTab(initialTab);
      }
    }

    private void ObserveNavigation()
    {
      FieldInfo field;
      // Reads a private list named _list from the stack object's runtime type. If that field is
      // missing, the stack goes unobserved and the previous subscription stays in place.
      IReadOnlyList<Page> stack = this.Navigation.NavigationStack;
      if ((field = stack.GetType().GetTypeInfo().GetDeclaredField("_list")) == null)
        return;
      if (this.navigationStack != null)
        this.navigationStack.CollectionChanged -= new NotifyCollectionChangedEventHandler(this.NavigationStack_CollectionChanged);
      // The field value must be an ObservableCollection<Element>, otherwise the cast throws.
      this.navigationStack = (ObservableCollection<Element>) field.GetValue(stack);
      this.navigationStack.CollectionChanged += new NotifyCollectionChangedEventHandler(this.NavigationStack_CollectionChanged);
    }

    public void OpenSettings()
    {
      MessagingCenter.Send<INavigationManager>(this, "OpenSettings");
    }

    public void OpenSettingsCallAnnouncement()
    {
      MessagingCenter.Send<INavigationManager>(this, "OpenSettingsCallAnnouncement");
    }

    public Task PopAsync()
    {
      INavigation navigation = this.Navigation;
      // Needs at least two pages. For a count of 3, the page at index 1 becomes current before the
      // top page is popped. With one page, a completed task holding null is returned.
      int count = navigation.NavigationStack.Count;
      if (count > 1)
      {
        this.SetCurrentView(navigation.NavigationStack.ElementAt<Page>(count - 2));
        return navigation.PopAsync();
      }
      return Task.FromResult<Page>(null);
    }

    public Task PopModalAsync(bool animate = true)
    {
      INavigation navigation = this.Navigation;
      int count = navigation.ModalStack.Count;
      if (count > 0)
      {
        // With one modal (count 1, index -1), the top of the navigation stack becomes current.
        // With three modals, the modal at index 1 does. Application_ModalPopped sets the current
        // view again afterwards; SetCurrentView ignores the repeat.
        this.SetCurrentView(count - 2 < 0 ? navigation.NavigationStack.Last<Page>() : navigation.ModalStack.ElementAt<Page>(count - 2));
        return navigation.PopModalAsync(animate);
      }
      return Task.FromResult<Page>(null);
    }

    public Task PopToRootAsync()
    {
      INavigation navigation = this.Navigation;
      // The navigation stack must not be empty, or First throws.
      Page root = navigation.NavigationStack.First<Page>();
      this.SetCurrentView(root);
      return navigation.PopToRootAsync();
    }

    public async Task PopAllModalsInModalStackAsync(bool animate = true)
    {
      INavigation navigation = this.Navigation;
      // Each pop is awaited before the count is read again, so modals close one at a time from the
      // top.
      while (navigation.ModalStack.Count > 0)
        await this.PopModalAsync(animate);
    }

    private void RaiseOnShown(object sender)
    {
      if (!(sender is IViewShown viewShown))
        return;
      // Posted to the main thread, so OnShown runs after the current call returns. An exception
      // thrown by it is rethrown there.
      Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
      {
        try
        {
          viewShown.OnShown();
        }
        catch (Exception)
        {
          throw;
        }
      });
    }

    private void RaiseOnUnload(object sender)
    {
      if (!(sender is IViewUnload viewUnload))
        return;
      // Also posted to the main thread. Any exception from OnUnload is discarded.
      Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
      {
        try
        {
          viewUnload.OnUnload();
        }
        catch
        {
        }
      });
    }

    public void ReloadWebViews(bool onlyReloadIfUninitialized = false)
    {
      try
      {
        INavigation navigation = this.Navigation;
        if (navigation == null)
          return;
        foreach (Page page in navigation.ModalStack.Concat<Page>(navigation.NavigationStack))
        {
          if (page is Xamarin.Forms.TabbedPage tabbedPage)
          {
            foreach (ViewMainTabPage viewMainTabPage in tabbedPage.Children.Cast<ViewMainTabPage>())
            {
              foreach (WebViewUI childTab in viewMainTabPage.ChildTabs)
              {
                // When onlyReloadIfUninitialized is true, only web views not yet initialized are
                // touched.
                if (!onlyReloadIfUninitialized || !childTab.WebView.Initialized)
                {
                  // Only the selected tab of a visible main page reloads now. Every other matching
                  // tab is flagged to reload later.
                  if (this.CurrentViewType == ViewTypes.Main && childTab.Model.IsSelected)
                    childTab.WebView.Reload();
                  else
                    childTab.Reload = true;
                }
              }
            }
          }
          else if (page is IViewWebView viewWebView)
          {
            foreach (WebViewUI webView in viewWebView.WebViews)
            {
              // Web views on pages that are not tabbed reload at once.
              if (!onlyReloadIfUninitialized || !webView.WebView.Initialized)
                webView.WebView.Reload();
            }
          }
        }
      }
      catch (Exception ex)
      {
        LogUncategorized.Instance.Write(() => "NavigationManager.ReloadWebViews", ex);
      }
    }

    public void RemovePage(Page page)
    {
      this.Navigation.RemovePage(page);
    }

    public void SelectChildTab(Tabs tab)
    {
      MessagingCenter.Send<INavigationManager, Tabs>(this, Messages.MESSAGE_SELECTCHILDTAB, tab);
    }

    public void SelectTab(Tabs tab, string tabData = null)
    {
      // The tab and optional data travel together as one tuple message. Subscribers decide how the
      // data is used.
      MessagingCenter.Send<INavigationManager, Tuple<Tabs, string>>(this, Messages.MESSAGE_SELECTTAB, new Tuple<Tabs, string>(tab, tabData));
    }

    public void SetConnectionState(ConnectionStates connectionState)
    {
      // Repeated states are ignored. Any state other than Connecting is accepted only after
      // contacts, journal items and patterns are all loaded and the server event queue is empty. Until then
      // the change is dropped rather than queued.
      if (connectionState.Equals(ConnectionState))
        return;
      if (connectionState != ConnectionStates.Connecting)
      {
        ModelInitializationStates state = App.ModelInitializationState;
        if ((state & ModelInitializationStates.ContactsLoaded) == 0 || (state & ModelInitializationStates.JournalItemsLoaded) == 0 || (state & ModelInitializationStates.PatternsLoaded) == 0 || !App.NumberOfServerEventsInQueue.Equals(0))
          return;
      }
      // From here the new state is stored first, then App reacts to it, then views are told on the
      // main thread, then the web views are told through script.
      LogNetworkReachability.Instance.Write(() => string.Format("NavigationManager.SetConnectionState. connectionState = [{0}].", connectionState));
      this.ConnectionState = connectionState;
      App.ExecuteOnState(connectionState);
      Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
      {
        // This runs later on the main thread and reads ConnectionState then. If the state changes
        // again before it runs, views get the latest value.
        INavigation navigation = this.Navigation;
        if (navigation == null)
          return;
          foreach (Page page in navigation.ModalStack.Concat<Page>(navigation.NavigationStack))
        {
          if (page is Xamarin.Forms.TabbedPage tabbedPage)
          {
            // Connection state goes to each child of a tabbed page, and to any other page that
            // implements the interface.
            foreach (Page child in tabbedPage.Children)
            {
              if (child is IViewConnectionState viewConnectionState)
                viewConnectionState.SetConnectionState(this.ConnectionState);
            }
          }
          else if (page is IViewConnectionState viewConnectionState)
            viewConnectionState.SetConnectionState(this.ConnectionState);
        }
      });
      try
      {
        LogNetworkReachability.Instance.Write(() => string.Format("NaviagationManager.SetConnectionState {0}", connectionState));
        // Sends the state's enum name to every web view on every page through Tabs.All. A failure
        // is logged and not rethrown.
        NavigationManager.Instance.EvaluateJavascript("onConnectionStateChanged", new string[1]
        {
          connectionState.ToString()
        });
      }
      catch (Exception ex)
      {
        LogNetworkReachability.Instance.Write(() => string.Format("NaviagationManager.SetConnectionState: Failed while delivering ConnectionState to WebView. Exception {0}", ex));
      }
    }

    private void SetCurrentView(Page currentView)
    {
      // A NavigationPage wrapper is replaced by its visible page. Any tabbed page is replaced by
      // the app's main page, so the tracked view is always the inner or root page.
      if (currentView is NavigationPage)
        currentView = ((NavigationPage) currentView).CurrentPage;
      else if (currentView is Xamarin.Forms.TabbedPage)
        currentView = Application.Current.MainPage;
      // Returns early when the page is already current. The type properties and messages are then
      // left untouched.
      if (currentView == this.CurrentView)
        return;
      this.CurrentView = currentView;
      switch (currentView)
      {
        // The three root types also update the main view and its type, which sets the status bar
        // style. All other pages change only CurrentViewType.
        case ViewBackground _:
          this.CurrentViewMain = currentView;
          this.CurrentViewTypeMain = ViewTypes.Background;
          this.CurrentViewType = ViewTypes.Background;
          break;
        case ViewChat _:
          this.CurrentViewType = ViewTypes.Chat;
          break;
        case ViewChatAttachment _:
          this.CurrentViewType = ViewTypes.ChatAttachment;
          break;
        case ViewChatAttachmentAddPhotoVideo _:
          this.CurrentViewType = ViewTypes.ChatAttachmentAddPhotoVideo;
          break;
        case ViewChatDetails _:
          this.CurrentViewType = ViewTypes.ChatDetails;
          break;
        case ViewConnect _:
          this.CurrentViewMain = currentView;
          this.CurrentViewTypeMain = ViewTypes.Connect;
          this.CurrentViewType = ViewTypes.Connect;
          break;
        case ViewContact _:
          this.CurrentViewType = ViewTypes.Contact;
          break;
        case ViewJournalItemMessageFax _:
          this.CurrentViewType = ViewTypes.JournalItemMessageFax;
          break;
        case ViewCallForwarding _:
          this.CurrentViewType = ViewTypes.CallForwarding;
          break;
        case ViewConnectionTest _:
          this.CurrentViewType = ViewTypes.ConnectionTest;
          break;
        case ViewEasterEgg _:
          this.CurrentViewType = ViewTypes.EasterEgg;
          break;
        case ViewInfoCallAnnouncement _:
          this.CurrentViewType = ViewTypes.InfoCallAnnouncement;
          break;
        case ViewJournalItem _:
          this.CurrentViewType = ViewTypes.JournalItem;
          break;
        case ViewLogging _:
        case ViewLoggingModal _:
          this.CurrentViewType = ViewTypes.Logging;
          break;
        case ViewLogin _:
          this.CurrentViewType = ViewTypes.Login;
          break;
        case ViewLoginScan _:
          this.CurrentViewType = ViewTypes.LoginScan;
          break;
        case ViewMain _:
          this.CurrentViewMain = currentView;
          this.CurrentViewTypeMain = ViewTypes.Main;
          this.CurrentViewType = ViewTypes.Main;
          break;
        case ViewMeeting _:
          this.CurrentViewType = ViewTypes.Meeting;
          break;
        case ViewMembers _:
          this.CurrentViewType = ViewTypes.Members;
          break;
        case ViewPresence _:
          this.CurrentViewType = ViewTypes.Presence;
          break;
        case ViewReminder _:
          this.CurrentViewType = ViewTypes.Reminder;
          break;
        case ViewSettings _:
          this.CurrentViewType = ViewTypes.Settings;
          break;
        case ViewSettingsDiagnostic _:
        case ViewSettingsDiagnosticModal _:
          this.CurrentViewType = ViewTypes.SettingsDiagnostic;
          break;
        case ViewSoftphoneCall _:
          this.CurrentViewType = ViewTypes.Softphone;
          break;
        case ViewDeveloperSettings _:
          this.CurrentViewType = ViewTypes.DeveloperSettings;
          break;
        case ViewSearchContacts _:
          this.CurrentViewType = ViewTypes.ViewSearchContacts;
          break;
        case ViewConsultation _:
          this.CurrentViewType = ViewTypes.Consultation;
          break;
        case ViewConsultationContactDetail _:
          this.CurrentViewType = ViewTypes.ConsultationContactDetail;
          break;
        // Any page type not listed, including the white placeholder page made in Start, sets
        // Unknown.
        default:
          this.CurrentViewType = ViewTypes.Unknown;
          break;
      }
      try
      {
        // Detach before attach, so a page that becomes current more than once hides the keyboard
        // only once when it disappears.
        currentView.Disappearing -= new EventHandler(this.CurrentView_Disappearing);
        currentView.Disappearing += new EventHandler(this.CurrentView_Disappearing);
      }
      catch (Exception ex)
      {
        LogUncategorized.Instance.Write(() => "NavigationManager.SetCurrentView", ex);
      }
      // Swipe for the menu is enabled only while the main page is current.
      this.SetMenuSwipe(this.CurrentView is ViewMain);
    }

    public void SetMenuSwipe(bool gestureEnabled)
    {
      MessagingCenter.Instance.Send<INavigationManager, bool>(this, "SetMenuSwipe", gestureEnabled);
    }

    public void SetStatusBarStyle(StatusBarStyles statusBarStyle)
    {
      MessagingCenter.Send<INavigationManager, StatusBarStyles>(this, Messages.MESSAGE_SETSTATUSBARSTYLE, statusBarStyle);
    }

    public void SetStatusNew(string id, bool isNew = false)
    {
      // Only sent when the service supports ClearActions.
      if (!VersionInformation.Instance.CheckServiceVersion(ServiceVersions.ClearActions))
        return;
      // The argument is a JSON object built from an anonymous type. For example, id "a1" and isNew
      // true give {"id":"a1","isNew":true}. It goes to the Chats and JournalItems tabs only.
      NavigationManager.Instance.EvaluateJavascript("$.app.setStatusNew", new string[1]
      {
        JsonConvert.SerializeObject( new { id, isNew })
      }, Tabs.Chats | Tabs.JournalItems);
    }

    public void SetStatusUnread(string id, bool isUnread = false)
    {
      if (!VersionInformation.Instance.CheckServiceVersion(ServiceVersions.ClearActions))
        return;
      // Same shape as SetStatusNew, with the property isUnread, for example
      // {"id":"a1","isUnread":false}.
      NavigationManager.Instance.EvaluateJavascript("$.app.setStatusUnread", new string[1]
      {
        JsonConvert.SerializeObject( new { id, isUnread })
      }, Tabs.Chats | Tabs.JournalItems);
    }

    public void ShowMenu(bool showMenu)
    {
      MessagingCenter.Instance.Send<INavigationManager, bool>(this, "ShowMenu", showMenu);
    }

    public void Start(
      App.ApplicationStates applicationState = App.ApplicationStates.Active)
    {
      try
      {
        // Remove before add, so calling Start again leaves a single subscription to each modal
        // event.
        Application.Current.ModalPopped -= new EventHandler<ModalPoppedEventArgs>(this.Application_ModalPopped);
      }
      catch
      {
      }
      try
      {
        Application.Current.ModalPushed -= new EventHandler<ModalPushedEventArgs>(this.Application_ModalPushed);
      }
      catch
      {
      }
      Application.Current.ModalPopped += new EventHandler<ModalPoppedEventArgs>(this.Application_ModalPopped);
      Application.Current.ModalPushed += new EventHandler<ModalPushedEventArgs>(this.Application_ModalPushed);
      // Only the Active state marks the manager as started. Any other state shows the background
      // view and leaves hasStartedActive as it was.
      if (applicationState == App.ApplicationStates.Active)
      {
        this.hasStartedActive = true;
        Application current = Application.Current;
        ContentPage contentPage1 = new ContentPage();
        contentPage1.BackgroundColor = Xamarin.Forms.Color.White;
        ContentPage contentPage2 = contentPage1;
        // A plain white page wrapped in a NavigationPage is shown first. It is replaced at once by
        // the connect view, because CurrentViewTypeMain is not yet Connect.
        current.MainPage = new NavigationPage(contentPage2);
        // Reads the call service instance before the connect view is shown. The value itself is
        // discarded.
        CallService _ = CallService.Instance;
        // The stored credential-valid setting becomes authenticateOnAppearing for the connect
        // page.
        this.DisplayViewConnect(CALBEREL.SoldeTor.Settings.Settings.WebAppCredentialValid);
      }
      else
        this.DisplayViewBackground();
    }

    public bool WebViewInitialized(Tabs tabs)
    {
      if (!(this.CurrentViewMain is ViewMain currentViewMain))
        return false;
      // Returns the Initialized flag of the first child tab whose Id shares a bit with the mask.
      // Later matches are not checked. Returns false when nothing matches or the main root is not
      // ViewMain.
      foreach (ViewMainTabPage viewMainTabPage in currentViewMain.Tabs.Cast<ViewMainTabPage>())
      {
        foreach (WebViewUI childTab in viewMainTabPage.ChildTabs)
        {
          if ((tabs & childTab.Model.Id) != 0)
            return childTab.WebView.Initialized;
        }
      }
      return false;
    }

    private static Page GetBackgroundPage()
    {
      ViewBackground element = new ViewBackground();
      // The root pages built by these helpers hide the navigation bar of the NavigationPage that
      // hosts them.
      NavigationPage.SetHasNavigationBar(element, false);
      return element;
    }

    private static Page GetConnectPage(
      bool authenticateOnAppearing = true,
      TimeSpan? authenticateDelay = null,
      Exception exception = null,
      FRWCredentialsValidationResult validationResult = FRWCredentialsValidationResult.Ok)
    {
      ViewConnect element = new ViewConnect()
      {
        AuthenticateOnAppearing = authenticateOnAppearing,
        AuthenticateDelay = authenticateDelay,
        Exception = exception,
        ValidationResult = validationResult
      };
      NavigationPage.SetHasNavigationBar(element, false);
      return element;
    }

    private static Page GetEasterEggPage()
    {
      ViewEasterEgg element = new ViewEasterEgg();
      NavigationPage.SetHasNavigationBar(element, false);
      return element;
    }

    private void Application_ModalPopped(object sender, ModalPoppedEventArgs e)
    {
      // The popped modal is unloaded. The current view then becomes the new top modal, or the top
      // of the navigation stack if no modal is left.
      this.RaiseOnUnload(e.Modal);
      INavigation navigation = this.Navigation;
      IReadOnlyList<Page> modalStack = navigation.ModalStack;
      if (modalStack.Count > 0)
      {
        this.SetCurrentView(modalStack.Last<Page>());
      }
      else
      {
        IReadOnlyList<Page> navigationStack = navigation.NavigationStack;
        // With an empty navigation stack the current view is left as it was.
        if (navigationStack.Count <= 0)
          return;
        this.SetCurrentView(navigationStack.Last<Page>());
      }
    }

    private void Application_ModalPushed(object sender, ModalPushedEventArgs e)
    {
      // Only OnShown is raised for a pushed modal. The current view was already set by the
      // DisplayView method that pushed it.
      this.RaiseOnShown(e.Modal);
    }

    private void CurrentView_Disappearing(object sender, EventArgs e)
    {
      // Any page recorded through SetCurrentView hides the keyboard as it disappears.
      this.HideKeyboard();
    }

    private void NavigationStack_CollectionChanged(
      object sender,
      NotifyCollectionChangedEventArgs e)
    {
      // Read before the switch so a removal can make the new top page current.
      IReadOnlyList<Page> navigationStack = this.Navigation.NavigationStack;
      switch (e.Action)
      {
        case NotifyCollectionChangedAction.Add:
          // Each page added to the observed stack gets OnShown on the main thread.
          foreach (object newItem in (IEnumerable) e.NewItems)
          {
            this.RaiseOnShown(newItem);
          }
          break;
        case NotifyCollectionChangedAction.Remove:
          // Removed pages get OnUnload, then the new top of the stack becomes current. Replace,
          // Move and Reset actions are ignored.
          foreach (object oldItem in (IEnumerable) e.OldItems)
          {
            this.RaiseOnUnload(oldItem);
          }
          if (navigationStack.Count <= 0)
            break;
          this.SetCurrentView(navigationStack.Last<Page>());
          break;
      }
    }
  }
}
