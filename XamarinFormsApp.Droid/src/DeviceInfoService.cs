/*
 * Android's device report: the Android id, OS version, idiom, model, maker and hardware.
 */
using System;
using Android.OS;
using Android.Provider;
using Xamarin.Forms;

[assembly: Dependency(typeof(XamarinFormsApp.Droid.DeviceInfoService))]

namespace XamarinFormsApp.Droid
{
    public class DeviceInfoService : IGetDeviceInfo
    {
        public DeviceInfo GetDeviceInfo()
        {
            string deviceId;
            try
            {
                deviceId = Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Settings.Secure.AndroidId) ?? "<error>";
            }
            catch (Exception)
            {
                deviceId = "<error>";
            }

            return new DeviceInfo(deviceId, Device.RuntimePlatform, Build.VERSION.Release, Device.Idiom.ToString(), Build.Model, Build.Manufacturer, Build.Hardware);
        }
    }
}
