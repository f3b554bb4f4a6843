/*
 * Reports whether the system root directory has at least 0.1 GB free; if reading storage throws,
 * the answer stays true.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Xamarin.Essentials;

public static class StorageInformation
{
    public static bool EspacoDisponivel()
    {
        bool espacoDisponivel = true;
        double totalSpace = 100;
        try
        {
            totalSpace = Android.OS.Environment.StorageDirectory.TotalSpace;

            // Bytes to GB, e.g. 52,428,800 free bytes gives about 0.049 GB, below 0.1, so the
            // result is false.
            double freeSpaceInGB = Android.OS.Environment.RootDirectory.FreeSpace / (1024.0 * 1024 * 1024);
            if (freeSpaceInGB < .1)
            {
                espacoDisponivel = false;
            }

        }
        catch { }
        return espacoDisponivel;
    }
}
