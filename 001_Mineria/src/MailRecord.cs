/*
 * Mail entry that fastJSON fills from single-letter keys, with a lookup over its tags.
 */
using System;
using fastJSON;

public sealed class MailRecord {

[SerializedName("A")]
public string Subject;

[SerializedName("B")]
public DateTime SentAt;

[SerializedName("C")]
public int Priority;

[SerializedName("D")]
public string[] Tags;

[SerializedName("E")]
public string Sender;

[SerializedName("F")]
public string Body;

[SerializedName("G")]
public string ContinentId;

/// <summary>
/// Matching uses string equality. A null Tags array or no match returns false.
/// </summary>
public bool HasTag(string tag) {
    bool found = false;
    if (Tags != null) {
        for (int i = 0; i < Tags.Length; ++i) {
            if (tag == Tags[i]) {
                found = true;
                break;
            }
        }
    }
    return found;
}
}
