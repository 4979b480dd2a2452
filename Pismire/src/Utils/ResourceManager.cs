/*
 * Looks up localized strings by name in XML files under the config path's Languages folder, and
 * caches each parsed file in process with a dependency on that file. A lookup without a language
 * uses the current member's language; a failed or empty load falls back to the default language; a
 * name that is not found returns the name itself.
 */
using System;
using System.Collections;
using Pismire.Components;

namespace Pismire.Utils {
	/// <summary>
	/// 资源管理器
	/// </summary>
	public class ResourceManager {
		/// <summary>
		/// 获取当前语言资源中的指定资源内容
		/// </summary>
		/// <param name="name">资源名称</param>
		/// <returns>资源内容</returns>
		public static string GetString(string name) {
			// 读取会员时出错的提示也要取资源: 这时用默认语言, 不再读会员
			if (s_ReadingLanguage) {
				// This branch runs when the lookup is re-entered while the member's language is
				// being read, for example by an error message raised there. It uses the default
				// language so the member is not read again.
				return ResourceManager.GetString(name, PismireRuntime.Application.DefaultLanguage, "Resources.xml", false);
			}
			string language;
			s_ReadingLanguage = true;
			try {
				language = PismireContext.Current.Member.User.Language;
			} finally {
				// The flag is reset even when reading the member throws, so later lookups on this
				// thread use the member's language again.
				s_ReadingLanguage = false;
			}
			return ResourceManager.GetString(name, language, "Resources.xml", false);
		}

		/// <summary>
		/// The flag is per thread, so a lookup in progress on one request thread does not force the
		/// default language on others.
		/// </summary>
		[ThreadStatic]
		private static bool s_ReadingLanguage;

		/// <summary>
		/// 获取指定语言资源中的指定资源内容
		/// </summary>
		/// <param name="name">资源名称</param>
		/// <param name="language">指定语言</param>
		/// <param name="defaultOnly">是否只是用默认语言</param>
		/// <returns>资源内容</returns>
		public static string GetString(string name, string language, bool defaultOnly) {
			return ResourceManager.GetString(name, language, "Resources.xml", defaultOnly);
		}

		/// <summary>
		/// 获取指定语言资源中的指定资源内容
		/// </summary>
		/// <param name="name">资源名称</param>
		/// <param name="language">指定语言</param>
		/// <param name="fileName">资源文件</param>
		/// <param name="defaultOnly">是否只是用默认语言</param>
		/// <returns>资源内容</returns>
		public static string GetString(string name, string language, string fileName, bool defaultOnly) {
			Hashtable resource = ResourceManager.GetResource(language, fileName, defaultOnly);
			string text = resource[name] as string;
			if (text == null) {
				// An unknown name returns the name itself, never null.
				text = name;
			}
			return text;
		}

		/// <summary>
		/// 缓存载入依赖于文件的指定语言的资源内容，可设置是否使用 默认语言
		/// </summary>
		/// <param name="language">语言名</param>
		/// <param name="fileName">资源文件</param>
		/// <param name="defaultOnly">是否只是用默认语言</param>
		/// <returns>资源内容</returns>
		private static Hashtable GetResource(string language, string fileName, bool defaultOnly) {
			string resourceCacheKeyFormat = "{0}_Resource_LG{1}FN{2}DO{3}";
			if (defaultOnly) {
				language = PismireRuntime.Application.DefaultLanguage;
			}
			// For example, CacheName 'PismireCache', language 'en-us', file 'Resources.xml' and
			// defaultOnly false give 'PismireCache_Resource_LGen-usFNResources.xmlDOFalse'.
			string cacheKey = string.Format(
				resourceCacheKeyFormat,
				PismireRuntime.Application.CacheName,
				language,
				fileName,
				defaultOnly);
			Hashtable resource = HeyCacher.Caches.Get(cacheKey, CacheTack.Inporc) as Hashtable;
			if (resource == null) {
				resource = LoadResource(language, cacheKey, fileName);
				// A missing, unreadable or empty file for the requested language is replaced by
				// the default language's file, cached under that language's key.
				if (resource == null || resource.Count < 1) {
					language = PismireRuntime.Application.DefaultLanguage;
					cacheKey = string.Format(
						resourceCacheKeyFormat,
						PismireRuntime.Application.CacheName,
						language,
						fileName,
						defaultOnly);
					resource = LoadResource(language, cacheKey, fileName);
				}
			}
			return resource;
		}

		/// <summary>
		/// 载入依赖于文件的指定语言的资源内容
		/// </summary>
		/// <param name="language">语言名</param>
		/// <param name="cacheKey">缓存键</param>
		/// <param name="fileName">资源文件</param>
		/// <returns>资源内容</returns>
		private static Hashtable LoadResource(string language, string cacheKey, string fileName) {
			string filePath = PismireRuntime.ConfigPath + "\\Languages\\" + language + "\\" + fileName;

			Hashtable resource = new Hashtable();
			System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
			xmlDocument.XmlResolver = null;
			HeyCacher.Components.Expirations.FileDependency fileDependency;
			try {
				fileDependency = new HeyCacher.Components.Expirations.FileDependency(filePath);
				xmlDocument.Load(filePath);
			} catch {
				// A failed load returns an empty table without caching it, so the file is tried
				// again on the next lookup.
				return resource;
			}

			foreach (System.Xml.XmlNode childNode in xmlDocument.SelectSingleNode("root").ChildNodes) {
				if (childNode.NodeType != System.Xml.XmlNodeType.Comment) {
					// Every child that is not a comment needs a name attribute, and a repeated
					// name makes Add throw.
					resource.Add(childNode.Attributes["name"].Value, childNode.InnerText);
				}
			}

			HeyCacher.Caches.Set(cacheKey, resource, CacheTack.Inporc, new HeyCacher.Components.Expirations.ICacheItemExpiration[] { fileDependency });
			return resource;
		}
	}
}
