using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Objects shown only while their I2 language (e.g. "Chinese" or "English") is the current one.
/// </summary>
[Serializable]
public class LanguageObjectGroup
{
    public string i2Language;
    public List<GameObject> objects = new List<GameObject>();
}
