using fastJSON;
using Mineria.Data;

public sealed class MailboxState : ObservableEntity {

#region Fields

/// <summary>
/// These fields and lists are marked Transient. Only the two counts are serialized, through the
/// properties keyed A and B.
/// </summary>
[Transient]
int _inboxUnreadCount;
[Transient]
int _starredCount;
[Transient]
public ObservableList<MailItem> inboxMails;
[Transient]
public ObservableList<MailItem> archivedMails;
[Transient]
public ObservableList<MailItem> trashedMails;
[Transient]
public ObservableList<MailItem> starredMails;

#endregion

#region Constructors

public MailboxState() {
    inboxMails = new ObservableList<MailItem>();
    archivedMails = new ObservableList<MailItem>();
    trashedMails = new ObservableList<MailItem>();
    starredMails = new ObservableList<MailItem>();
}

#endregion

#region Properties

[SerializedName("A")]
public int InboxUnreadCount {
    get { return _inboxUnreadCount; }
    // Every set saves the whole state at once, even when the value is unchanged.
    set {
        _SetProperty<int>(StringTable.Get2(1990686095), ref _inboxUnreadCount, value);
        PersistCache();
    }
}

[SerializedName("B")]
public int StarredCount {
    get { return _starredCount; }
    set {
        _SetProperty<int>(StringTable.Get2(1990673789), ref _starredCount, value);
        PersistCache();
    }
}

#endregion

#region Methods

public static MailboxState GetInstance() {
    // When no stored state exists, a new empty state is returned, so the result is never null.
    MailboxState state = StorageHelper.ReadFromPersistent<MailboxState>(StringTable.Get2(1990686102));
    if (state == null) {
        state = new MailboxState();
    }
    return state;
}

public void PersistCache() {
    StorageHelper.SaveToPersistent<MailboxState>(this, StringTable.Get2(1990686102));
}

public void MarkAsRead(MailItem mail) {
    // Mail already read sends nothing and leaves the count alone. The unread count drops only for
    // inbox mail, status 0.
    if (!mail.IsRead) {
        MarkReadRequest request = new MarkReadRequest();
        MailRequest data = new MailRequest();
        // The request carries a new MailItem holding only the id.
        MailItem key = new MailItem();
        key.Id = mail.Id;
        data.Mail = key;
        request.Send(data);
        if (mail.Status == 0) {
            InboxUnreadCount -= 1;
        }
        // ReadFlags 1 is the same value _UpdateFlags writes for unstarred mail.
        mail.ReadFlags = 1;
    }
}

public void DeleteMail(MailItem mail) {
    mail.IsRead = false;
    mail.IsStarred = false;
    DeleteMailRequest request = new DeleteMailRequest();
    MailRequest data = new MailRequest();
    MailItem key = new MailItem();
    key.Id = mail.Id;
    data.Mail = key;
    request.Send(data);
    // A status outside 0 to 2 still sends the delete request but leaves every list unchanged.
    switch (mail.Status) {
    case 0: inboxMails.Remove(mail); break;
    case 1: archivedMails.Remove(mail); break;
    case 2: trashedMails.Remove(mail); break;
    }
}

/// <summary>
/// Returns true only when the star state changed. Starring at the Player.Current.MaxStarredMails
/// limit shows the out-of-stars error and changes nothing.
/// </summary>
public bool TryToggleStar(MailItem mail, bool starred) {
    bool changed = false;
    if (mail.IsStarred != starred) {
        if (starred) {
            if (StarredCount < Player.Current.MaxStarredMails) {
                _SetStarred(mail, starred);
                MessageBox.Show(Localization.Get(StringTable.Get2(1990686112)));
                changed = true;
            }
            else {
                MessageBox.Show(ServerErrorCode.ERROR_MAIL_OUT_OF_STARS);
            }
        }
        else {
            _SetStarred(mail, starred);
            MessageBox.Show(Localization.Get(StringTable.Get2(1990686024)));
            changed = true;
        }
    }
    return changed;
}

public void AddMail(MailItem mail) {
    switch (mail.Status) {
    case 0:
        if (!mail.IsRead) {
            if (mail.Sender != null) {
                MessageBox.Show(string.Format(Localization.Get(StringTable.Get2(1990686034)), mail.Sender.NameWithShortCode));
            }
            InboxUnreadCount += 1;
        }
        // Each status list holds a mail at most once and is re-sorted after every insert.
        if (inboxMails.IndexOf(mail) < 0) {
            inboxMails.Add(mail);
            inboxMails.Sort();
        }
        break;
    case 1:
        if (archivedMails.IndexOf(mail) < 0) {
            archivedMails.Add(mail);
            archivedMails.Sort();
        }
        break;
    case 2:
        if (trashedMails.IndexOf(mail) < 0) {
            trashedMails.Add(mail);
            trashedMails.Sort();
        }
        break;
    }
    // The state is saved even when the status matches no list.
    PersistCache();
}

/// <summary>
/// This overwrites the stored state with an empty one, then disposes the temporary object.
/// </summary>
public static void ResetInstance() {
    MailboxState state = new MailboxState();
    state.PersistCache();
    ReferenceUtil.DestroyAndClear(ref state);
}

#endregion

#region Private Methods

protected override void _DisposeInternal() {
    ReferenceUtil.DestroyAndClear(ref inboxMails);
    ReferenceUtil.DestroyAndClear(ref archivedMails);
    ReferenceUtil.DestroyAndClear(ref trashedMails);
    ReferenceUtil.DestroyAndClear(ref starredMails);
    // The owned lists are released before the base disposal runs.
    base._DisposeInternal();
}

void _UpdateFlags(ObservableList<MailItem> list, MailItem mail, bool starred) {
    int index = list.IndexOf(mail);
    if (index >= 0) {
        // Flags become 8 when starred and 1 when not, and only if the mail is in that list.
        list[index].ReadFlags = starred ? (byte)8 : (byte)1;
    }
}

void _SetStarred(MailItem mail, bool starred) {
    // Starring or unstarring marks the mail read locally, without MarkAsRead's request or
    // unread-count change.
    mail.IsRead = true;
    StarMailRequest request = new StarMailRequest();
    MailRequest data = new MailRequest();
    data.Starred = starred;
    MailItem key = new MailItem();
    key.Id = mail.Id;
    data.Mail = key;
    request.Send(data);
    switch (mail.Status) {
    case 0: _UpdateFlags(inboxMails, mail, starred); break;
    case 2: _UpdateFlags(trashedMails, mail, starred); break;
    case 1: _UpdateFlags(archivedMails, mail, starred); break;
    }
    // starredMails is re-sorted after each add, and StarredCount follows every add and removal.
    if (starred) {
        starredMails.Add(mail);
        starredMails.Sort();
        StarredCount += 1;
    }
    else {
        starredMails.Remove(mail);
        StarredCount -= 1;
    }
}

#endregion

}
