/*
 * Holds one language entry built by LanguageService: display header, folder name as flag, icon
 * URI, culture and its loaded resource dictionary.
 */
using System;
using System.Globalization;
using System.Windows;

namespace ICloudRecovery.Service
{
	public class LanguageInfo
	{
		public string Header { get; set; }

		public string Flag { get; set; }

		public Uri Icon { get; set; }

		public CultureInfo Info { get; set; }

		public ResourceDictionary Resource { get; set; }
	}
}
