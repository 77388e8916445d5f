// Stand-in for the NativeShare plugin: there is no share sheet here, so Share prints what
// would be shared.
using System.Collections.Generic;
using UnityEngine;

public class NativeShare
{
    public static readonly List<string> Shared = new List<string>();
    private readonly List<string> mFiles = new List<string>();
    private string mSubject, mText, mTitle;

    public NativeShare AddFile(string filePath) { mFiles.Add(filePath); return this; }
    public NativeShare SetSubject(string subject) { mSubject = subject; return this; }
    public NativeShare SetText(string text) { mText = text; return this; }
    public NativeShare SetTitle(string title) { mTitle = title; return this; }

    public void Share()
    {
        var line = "title=" + mTitle + " subject=" + mSubject + " text=" + mText + " files=" + string.Join(";", mFiles);
        Shared.Add(line);
        Debug.Log("[NativeShare] " + line);
    }
}
