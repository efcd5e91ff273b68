/*
 * Returns localized strings from the embedded resources of the loaded assembly whose name matches
 * a configured namespace. SetNamespace or SetCulture runs Init, which picks a resource base name
 * by trying the chosen culture or the current UI culture, then the installed UI culture. Each
 * culture is tried as language-region and then as language only, with English as the final
 * fallback. Every attempt overwrites the shared static manager and resource set, and GetString
 * reads whatever is left. A namespace must be set before a culture, since Init throws without one.
 */
namespace Search.Toolkit
{
  using System;
  using System.Globalization;
  using System.Reflection;
  using System.Resources;
  using Search.Toolkit.Logger;

  public static class ResourceHelper
  {
    private static string _mainNamespace;
    private static CultureInfo _cultureInfo;
    private static Assembly _mainAssembly;
    /// <summary>
    /// Replaced on each lookup attempt. It is null until an assembly with the namespace's name is
    /// found.
    /// </summary>
    private static ResourceManager _resourceManager;
    /// <summary>
    /// Set only when a language-region or language-only lookup succeeded. It is null after the
    /// English fallback, so the fallback in GetString then yields the bracketed id.
    /// </summary>
    private static ResourceSet _resourceSet;

    /// <summary>
    /// Setting the same namespace again does not reload the resources; another namespace looks
    /// for its assembly again.
    /// </summary>
    public static void SetNamespace(string mainNamespace)
    {
      if (_mainNamespace != mainNamespace)
      {
        _mainNamespace = mainNamespace;
        // Clearing the assembly makes Init search the loaded assemblies for the new name instead
        // of reusing the old one.
        _mainAssembly = null;
        _resourceManager = null;
        Init();
      }
    }

    /// <summary>
    /// Equals keeps an equal culture from rerunning Init. If no namespace was set, Init throws
    /// InvalidOperationException. A null culture makes Init use the current UI culture.
    /// </summary>
    public static void SetCulture(CultureInfo culture)
    {
      if (!Equals(_cultureInfo, culture))
      {
        _cultureInfo = culture;
        Init();
      }
    }

    public static string GetString(string resourceId)
    {
      try
      {
        // Without a resource manager (no namespace set, or no assembly of that name) or without
        // the id in the resources, the id is returned in brackets.
        return _resourceManager?.GetString(resourceId, _cultureInfo) ?? "[" + resourceId + "]";
      }
      catch (MissingManifestResourceException exception)
      {
        // The manager throws this when no resources exist for its base name. The ResourceSet
        // cached by Init is tried next, and a miss there still gives the bracketed id.
        LogHelper.Log(exception.Message);

        if (_resourceSet != null)
        {
          string value = _resourceSet.GetString(resourceId);

          if (value != null)
          {
            return value;
          }

          LogHelper.Log("Missing ResourceId from resourceSet: " + resourceId);
        }

        LogHelper.Log("Missing ResourceId: " + resourceId);
        return "[" + resourceId + "]";
      }
    }

    /// <summary>
    /// Uses the known assembly's simple name when there is one, otherwise the configured namespace.
    /// With no assembly yet, it scans the loaded assemblies and stops at the first match whose
    /// resources pass ResourceFound. A failing match is kept with the English fallback, but the
    /// scan goes on, so a later match replaces it. With an assembly already known, it only reruns
    /// the culture search and logs the outcome.
    /// </summary>
    private static void Init()
    {
      CultureInfo culture = _cultureInfo ?? CultureInfo.CurrentUICulture;

      // Initialize namespace
      string mainNamespace = _mainAssembly != null ? _mainAssembly.FullName.Split(',')[0] : _mainNamespace;
      if (string.IsNullOrEmpty(mainNamespace))
      {
        throw new InvalidOperationException("Main Namespace is not initialized");
      }

      // Initialize assembly
      if (_mainAssembly == null)
      {
        foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
          var assemblyName = assembly.FullName.Split(',')[0];
          // The match ignores case, so namespace "myapp" matches assembly "MyApp", and "MyApp" is
          // then used in the base names.
          if (assemblyName.ToUpperInvariant().Equals(mainNamespace.ToUpperInvariant()))
          {
            mainNamespace = assemblyName;
            _mainAssembly = assembly;

            if (ResourceFound(culture, mainNamespace))
            {
              break;
            }
          }
        }
      }
      else
      {
        LogHelper.Log(ResourceFound(culture, mainNamespace) ? "ResourceHelper.Init() -> Found resources" : "ResourceHelper.Init() -> Resources NOT found");
      }
    }

    /// <summary>
    /// Tries the given culture, then the installed UI culture. If both fail, it releases the last
    /// tried manager and switches to the English base name, returning false. No ResourceSet is
    /// loaded for English, so _resourceSet stays null.
    /// </summary>
    private static bool ResourceFound(CultureInfo currentCultureInfo, string mainNamespace)
    {
      LogHelper.Log("   Checking if user UI culture is supported: " + currentCultureInfo);
      if (EvaluateLangRegionSupport(currentCultureInfo, mainNamespace))
      {
        LogHelper.Log("   User UI culture is supported: " + currentCultureInfo);
        return true;
      }

      LogHelper.Log("   User UI culture is NOT supported: " + currentCultureInfo);
      
      // check if the install culture evaluation.
      LogHelper.Log("   Checking if installed UI culture is supported: " + CultureInfo.InstalledUICulture);
      if (EvaluateLangRegionSupport(CultureInfo.InstalledUICulture, mainNamespace))
      {
        LogHelper.Log("   Installed UI culture is supported: " + CultureInfo.InstalledUICulture);
        return true;
      }

      LogHelper.Log("   Installed UI culture is NOT supported: " + CultureInfo.InstalledUICulture);      
      
      // Evaluation fallback to english
      LogHelper.Log("   Falling back to English");
      _resourceManager.ReleaseAllResources();
      _resourceSet = null;
      _resourceManager = new ResourceManager(mainNamespace + ".Resources.en.Resource", _mainAssembly);
      LogHelper.Log("resourceManager: " + _resourceManager.BaseName);

      return false;
    }

    /// <summary>
    /// Returns true when either the language-region or the language-only base name loads. The
    /// manager and set from the successful attempt stay in the static fields; after two failures,
    /// both have been released and the set is null.
    /// </summary>
    private static bool EvaluateLangRegionSupport(CultureInfo currentCultureInfo, string mainNamespace)
    {
      LogHelper.Log(">> EvaluateLangRegionSupport(" + currentCultureInfo + ")");

      // evaluate culture info support
      bool isSupportedLangRegion = FindLangRegionResource(currentCultureInfo, mainNamespace);
      bool resourceFound = true;

      if (!isSupportedLangRegion)
      {
        LogHelper.Log("   Failed to find lang region resource for user UI culture: " + currentCultureInfo);
        resourceFound = false;

        // does not support CultureInfo
        if (!FindLangResource(currentCultureInfo, mainNamespace))
        {
          LogHelper.Log("   Current user UI Language is NOT supported: " + currentCultureInfo.TwoLetterISOLanguageName);
          LogHelper.Log("<< EvaluateLangRegionSupport(" + currentCultureInfo + ")");
        }
        else
        {
          LogHelper.Log("   Current user UI Language is supported: " + currentCultureInfo.TwoLetterISOLanguageName);
          resourceFound = true;
        }
      }
      else
      {
        LogHelper.Log("   Successful found lang region resource for user UI culture: " + currentCultureInfo);
        LogHelper.Log("<< EvaluateLangRegionSupport(" + currentCultureInfo + ")");
      }

      return resourceFound;
    }

    private static bool FindLangRegionResource(CultureInfo currentCultureInfo, string mainNamespace)
    {
      LogHelper.Log(">> FindLangRegionResource()");

      // Hyphens are replaced by underscores, so ja-JP under namespace MyApp gives the base name
      // MyApp.Resources.ja_JP.Resource.
      _resourceManager = new ResourceManager(mainNamespace + ".Resources." + currentCultureInfo.ToString().Replace('-', '_') + ".Resource", _mainAssembly);
      bool haveSupportLangRegion = true;

      LogHelper.Log("   resourceManager: " + _resourceManager.BaseName);

      // if the system locale doesn't have a matching resource set, this step will fail:
      try
      {
        LogHelper.Log("   Verifying that user's current language is supported");
        // With createIfNotExists and tryParents both true, this throws
        // MissingManifestResourceException when nothing exists for this base name, which marks the
        // culture as unsupported.
        _resourceSet = _resourceManager.GetResourceSet(currentCultureInfo, true, true);
        LogHelper.Log("   User's current language is supported");
      }
      catch (MissingManifestResourceException)
      {
        _resourceManager.ReleaseAllResources();
        _resourceSet = null;
        LogHelper.Log("   Could not find support for user " + currentCultureInfo.DisplayName);
        haveSupportLangRegion = false;
      }

      LogHelper.Log("<< FindLangRegionResource()");

      return haveSupportLangRegion;
    }

    private static bool FindLangResource(CultureInfo currentCultureInfo, string mainNamespace)
    {
      LogHelper.Log(">> FindLangResource()");
      // Uses only the two-letter language, so ja-JP under MyApp gives MyApp.Resources.ja.Resource.
      // A failure releases the manager and clears the set.
      _resourceManager = new ResourceManager(mainNamespace + ".Resources." + currentCultureInfo.TwoLetterISOLanguageName + ".Resource", _mainAssembly);

      try
      {
        _resourceSet = _resourceManager.GetResourceSet(currentCultureInfo, true, true);
        LogHelper.Log("   User UI language IS supported " + currentCultureInfo.TwoLetterISOLanguageName);
      }
      catch (MissingManifestResourceException)
      {
        _resourceManager.ReleaseAllResources();
        _resourceSet = null;
        LogHelper.Log("   User UI language not supported " + currentCultureInfo.TwoLetterISOLanguageName);
        LogHelper.Log("<< FindLangResource()");
        return false;
      }

      LogHelper.Log("<< FindLangResource()");
      return true;
    }
  }
}
