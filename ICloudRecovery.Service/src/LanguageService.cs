/*
 * Loads one resource dictionary per language folder, picks the current language and copies its
 * entries into the shared default dictionary, so lookups see that language. InitializeLanguage
 * builds the list and ends by calling ChangeLanguage, which sets the thread cultures, saves the
 * choice to the registry and raises LanguageChangedEvent. GetString then reads from the merged
 * dictionary with an English fallback.
 */
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Markup;
using TS.Common.Helper;

namespace ICloudRecovery.Service
{
	public class LanguageService : ILanguageService
	{
		private LanguageInfo _CurrentLanguage;

		private List<LanguageInfo> _LanguageInfos = new List<LanguageInfo>();

		private ResourceDictionary _DefaultRD;

		public event EventHandler LanguageChangedEvent;

		public LanguageService(ResourceDictionary rd)
		{
			_DefaultRD = rd;
		}

		/// <summary>
		/// Each subdirectory X of localFolder is one language, loaded from X\X.xaml with Flag set
		/// to X. The entry scan stops once two recognised keys have been seen: "language_name" for
		/// Header and "language" for the culture; a "language" value matching no specific culture
		/// leaves Info null. The current language is the folder matching the saved registry value,
		/// else the installed UI culture, else en-US. Any exception is rethrown as a
		/// XamlParseException.
		/// </summary>
		public void InitializeLanguage(string localFolder)
		{
			try
			{
				// The saved language is read from this uninstall key, which ChangeLanguage also
				// writes to.
				string registryData = RegistryHelper.GetRegistryData(Registry.LocalMachine, "SoftWare\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{Peldabex iCareFone}_is1", "Inno Setup: Language");
				List<CultureInfo> cultureList = CultureInfo.GetCultures(CultureTypes.SpecificCultures).ToList();
				string[] directories = Directory.GetDirectories(localFolder);
				foreach (string text in directories)
				{
					ResourceDictionary language = new ResourceDictionary
					{
						Source = new Uri(Path.Combine(text, Path.GetFileNameWithoutExtension(text) + ".xaml"))
					};
					LanguageInfo languageInfo = new LanguageInfo();
					languageInfo.Flag = Path.GetFileNameWithoutExtension(text);
					languageInfo.Icon = new Uri("pack://application:,,,/iCareFone;component/Languages/" + languageInfo.Flag + "/" + languageInfo.Flag + ".png", UriKind.RelativeOrAbsolute);
					languageInfo.Resource = language;
					int num = 0;
					IDictionaryEnumerator enumerator2 = language.GetEnumerator();
					try
					{
						while (enumerator2.MoveNext())
						{
							DictionaryEntry dictionaryEntry = (DictionaryEntry)enumerator2.Current;
							if (dictionaryEntry.Key.Equals("language_name"))
							{
								languageInfo.Header = (dictionaryEntry.Value as string);
								num++;
							}
							else if (dictionaryEntry.Key.Equals("language"))
							{
								CultureInfo cultureInfo = cultureList.Find((CultureInfo p) => p.Name.Equals(dictionaryEntry.Value));
								if (cultureInfo != null)
								{
									languageInfo.Info = cultureInfo;
								}
								num++;
							}
							if (2 == num)
							{
								break;
							}
						}
					}
					finally
					{
						if (enumerator2 is IDisposable)
						{
							IDisposable disposable = enumerator2 as IDisposable;
							disposable.Dispose();
						}
					}
					_LanguageInfos.Add(languageInfo);
					if (Path.GetFileNameWithoutExtension(text).Equals(registryData))
					{
						_CurrentLanguage = languageInfo;
					}
				}
				if (_CurrentLanguage == null)
				{
					string sysLanguage = CultureInfo.InstalledUICulture.Name;
					LanguageInfo currentLanguage = _LanguageInfos.Find((LanguageInfo p) => p.Info.Name.Equals(sysLanguage));
					if (currentLanguage != null)
					{
						_CurrentLanguage = currentLanguage;
					}
					else
					{
						_CurrentLanguage = _LanguageInfos.Find((LanguageInfo p) => p.Info.Name.Equals("en-US"));
					}
				}
				ChangeLanguage(_CurrentLanguage);
			}
			catch (Exception ex)
			{
				throw new XamlParseException(ex.Message, ex);
			}
		}

		/// <summary>
		/// Only the calling thread's cultures change. Entries are added or replaced in the default
		/// dictionary, never cleared, so keys missing from the new language keep their previous
		/// value.
		/// </summary>
		public void ChangeLanguage(LanguageInfo info)
		{
			CultureInfo info2 = info.Info;
			Thread.CurrentThread.CurrentCulture = info2;
			Thread.CurrentThread.CurrentUICulture = info2;
			_CurrentLanguage = info;
			RegistryHelper.SetRegistryData(Registry.LocalMachine, "SoftWare\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{Peldabex iCareFone}_is1", "Inno Setup: Language", info.Flag);
			_DefaultRD.BeginInit();
			foreach (DictionaryEntry item in info.Resource)
			{
				if (_DefaultRD.Contains(item.Key))
				{
					_DefaultRD.Remove(item.Key);
				}
				_DefaultRD.Add(item.Key, item.Value);
			}
			_DefaultRD.EndInit();
			OnLanguageChanged();
		}

		LanguageInfo ILanguageService.GetCurrentLanguageInfo()
		{
			return _CurrentLanguage;
		}

		/// <summary>
		/// index is unsigned, so only the upper bound matters; an index past the end returns null.
		/// </summary>
		public LanguageInfo GetLanguageInfo(uint index)
		{
			LanguageInfo result = null;
			if (0 <= index && index < _LanguageInfos.Count)
			{
				result = _LanguageInfos[(int)index];
			}
			return result;
		}

		public uint GetLanguageCount()
		{
			return (uint)_LanguageInfos.Count;
		}

		public string GetCurrentLanguageFlag()
		{
			string result = null;
			if (_CurrentLanguage != null)
			{
				result = _CurrentLanguage.Flag;
			}
			return result;
		}

		/// <summary>
		/// A key absent from the merged dictionary is returned as is. Literal backslash-n pairs
		/// become newlines, so "A\\nB" shows as two lines. An empty or non-string value falls back
		/// to the language whose Header is "English", then to the key itself; that fallback text is
		/// not converted.
		/// </summary>
		public string GetString(string key)
		{
			if (!_DefaultRD.Contains(key))
			{
				return key;
			}
			string text = _DefaultRD[key] as string;
			if (!string.IsNullOrEmpty(text))
			{
				text = text.Replace("\\n", "\n");
			}
			if (string.IsNullOrEmpty(text))
			{
				foreach (LanguageInfo languageInfo in _LanguageInfos)
				{
					if (languageInfo.Header == "English")
					{
						text = (languageInfo.Resource[key] as string);
						break;
					}
				}
				if (string.IsNullOrEmpty(text))
				{
					text = key;
				}
			}
			return text;
		}

		private void OnLanguageChanged()
		{
			if (this.LanguageChangedEvent != null)
			{
				this.LanguageChangedEvent(this, new EventArgs());
			}
		}
	}
}
