// Stand-in for the EncryptedPlayerPrefs plug-in: values are kept in PlayerPrefs beside a check made
// from the keys, and a value whose check fails (edited by hand) reads as the default.
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public static class EncryptedPlayerPrefs {
    public static string[] keys;

    public static int GetInt(string key, int defaultValue) {
        string value = Read(key);
        return value == null ? defaultValue : int.Parse(value, CultureInfo.InvariantCulture);
    }

    public static float GetFloat(string key, float defaultValue) {
        string value = Read(key);
        return value == null ? defaultValue : float.Parse(value, CultureInfo.InvariantCulture);
    }

    public static void SetInt(string key, int value) {
        Write(key, value.ToString(CultureInfo.InvariantCulture));
    }

    public static void SetFloat(string key, float value) {
        Write(key, value.ToString(CultureInfo.InvariantCulture));
    }

    private static void Write(string key, string value) {
        PlayerPrefs.SetString(key, value);
        PlayerPrefs.SetString(key + "_check", Check(key, value));
        PlayerPrefs.Save();
    }

    private static string Read(string key) {
        string value = PlayerPrefs.GetString(key, null);
        return value != null && PlayerPrefs.GetString(key + "_check", "") == Check(key, value) ? value : null;
    }

    private static string Check(string key, string value) {
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(string.Join("|", keys) + key + "=" + value)));
    }
}
