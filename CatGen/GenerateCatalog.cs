using System;
using System.Text;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.IO;
using Microsoft.Win32;
using System.Collections;
using CatGen.Properties;
using System.Reflection;
using System.Linq;

using CustomControlLibrary;

namespace CatGen
{
    public class GenerateCatalog
    {
				
		// Local folder, e.g. \My Music\Catalog - Collection of catalog data and local album covers, could be part of another
		// collection of data that might contain local music files.
		string _catRoot;

		// Image folder, where we store copied local cover images where catalog:nolocal="false" or gif:durl="" 
		string _imgRoot;

		// catalog\include
		string _incRoot;
		
		// Name of sub-folder for catalog and image files.  
		string _sharedCatalogParent;
		bool _copyLocalImages = true;
		bool _copyWebImages;

		// themes folder
		string catalogThemesFolder;
		private bool OptimiseForWeb;

		// Constructor - prepares the catalog folders and themes
		public GenerateCatalog(string sharedMusicRootFolderName, bool CopyLocalImages, bool CopyWebImages, bool optimiseForWeb)
		{

			// setup shared catalog folder, in music folder based on passed leaf name
			SetSharedCatalogFolder(sharedMusicRootFolderName);

			// set derived variables
			string catRoot = Path.Combine(_sharedCatalogParent, "catalog" + Path.DirectorySeparatorChar);
			string imgRoot = Path.Combine(_sharedCatalogParent, "catalog" + Path.DirectorySeparatorChar + "covers");
			string incRoot = Path.Combine(_sharedCatalogParent, "catalog" + Path.DirectorySeparatorChar + "include");

			// Themes live beside the catalog folder, not inside it, so the wipe below leaves them
			// in place.
			catalogThemesFolder = Path.Combine(_sharedCatalogParent, "catalog_themes" + Path.DirectorySeparatorChar);

			// flow control flags
			_copyLocalImages = CopyLocalImages;
			_copyWebImages = CopyWebImages;
			_catRoot = catRoot;
			_imgRoot = imgRoot;
			_incRoot = incRoot;
			OptimiseForWeb = optimiseForWeb;

			// Any failure while clearing or copying is only logged, and construction still
			// completes.
			try
			{
				// If the catalog folder doesn't exist create it now
				if (Directory.Exists(catRoot) == false)
				{
					Directory.CreateDirectory(catRoot);
				}

				// Remove catalog files (I know this is a bit brutal)
				foreach(string stringToDelete in Directory.GetFiles(catRoot, "*.*", SearchOption.AllDirectories))
                {
                    // Every file except catalog.log is removed, so a log written during this run
                    // survives the wipe.
                    if (!stringToDelete.EndsWith("catalog.log"))
                    {
                        File.Delete(stringToDelete);
                    }
                }				
					
				// ... and sub-folders, deepest first: each parent is listed before its children
				foreach(string stringToDelete in Directory.GetDirectories(catRoot, "*", SearchOption.AllDirectories).Reverse())
					Directory.Delete(stringToDelete);
				

				// create if required and image folder, which copied web images need as well
				if (CopyLocalImages || CopyWebImages)
					Directory.CreateDirectory(imgRoot);
				
				// create include folder ready in case we need to optimise and write temp include files
				if (OptimiseForWeb)
					Directory.CreateDirectory(incRoot);
				
				// Ensure themes is present
				if (Directory.Exists(catalogThemesFolder) == false)
				{
					Directory.CreateDirectory(catalogThemesFolder);
				}
				
				// Only do copying first time on a new version
				DirectoryInfo themeDest = new DirectoryInfo(catalogThemesFolder);
								
				// get assembly version
				string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();

				// get latest user settings for updating catalog\themes
				Settings localSettings = CatGen.Properties.Settings.Default;
				// Themes are recopied when the assembly version differs from the saved one, or
				// when the themes folder has no subfolders, for example after the user deletes
				// them.
				if ((localSettings.lastVersion != version) || (themeDest.GetDirectories().Length == 0))
				{
					// log the info
					LogDebug.WriteLine(". copy latest catalog theme folders to application area ");

					// get source
					string themeSource = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "catalog_themes");
					LogDebug.WriteLine(". source " + themeSource);
					LogDebug.WriteLine(". destination " + catalogThemesFolder);

					// For efficiency lets do this if the folders exist
					if (Directory.Exists(themeSource) == true)
					{
						DirectoryInfo sourceFolder = new DirectoryInfo(themeSource);
						CopyUtility.CopyAllFiles(sourceFolder, themeDest, true);
					}
					
					// update the setting to indicate we have copied the latest themes   
					CatGen.Properties.Settings.Default.lastVersion = version;
					// Persisting the version stops later runs of the same build from copying the
					// themes again.
					CatGen.Properties.Settings.Default.Save();
				}

			}
			catch(Exception err)
			{
				// indicates issue with clearing down folders - likely still accessed by another process
				LogDebug.WriteLine("Exception clearing previous catalog: " + err.Message);
			}
        }

		/// <summary>
		/// Every subfolder of the themes folder counts as a theme. Returns an empty list when there
		/// are none.
		/// </summary>
		public ArrayList GetThemes()
		{
			ArrayList themes = new ArrayList();

			DirectoryInfo dirInfo = new DirectoryInfo(catalogThemesFolder);
			foreach(DirectoryInfo theme in dirInfo.GetDirectories())
			{
                // all directories are themes
                themes.Add(theme.Name);
			}
			
			return themes;
		}

		// This function is used by the xslt processor to retrieve the url for cover images
		public string imgUrl(string link)
		{	
			string filename;

			try
			{
				// A second character of ":" marks a drive-letter path such as "C:\...". A link
				// shorter than two characters throws here and ends in the catch, which returns the
				// link unchanged.
				if (link.Substring(1, 1) == ":")
				{
					// this is an absolute file - i.e. from local far - convery to relative
					FileInfo a = new FileInfo(link);

					if (_copyLocalImages == true)
					{
						// copy to Album folder
						string fileCoverImageSaveName = RemoveAccents(a.Name);
						// An existing cover is never overwritten. Two sources with the same
						// cleaned name both point to the first copy.
						if (File.Exists(Path.Combine(_imgRoot, fileCoverImageSaveName)) == false)
						{
							File.Copy(link, Path.Combine(_imgRoot, fileCoverImageSaveName));
						}

						LogDebug.WriteLine("imgUrl:: copied local file {0} to {1}/{2}", link, _imgRoot, fileCoverImageSaveName);

						// return name
						filename = Path.Combine("covers", fileCoverImageSaveName);

					}
					else
					{
						// return a relative reference, we're in catalog and its/music is/catalog/..
						LogDebug.WriteLine("imgUrl:: return relative file reference {0}", link.Replace(_sharedCatalogParent, ".."));
						// The catalog sits one level below the shared parent, so
						// "<parent>\Rock\a.jpg" becomes "..\Rock\a.jpg" relative to catalog.html.
						filename = link.Replace(_sharedCatalogParent, "..");
					}
				}
				else
				{
					// get url as is
					if (_copyWebImages == true)
					{
						// get auto image and save locally 
						string fileName = "artist_" + link.Substring(link.LastIndexOf("/") + 1);
						// The file is named "artist_" plus the last URL segment and always saved
						// as PNG, whatever that segment's extension says.
						string path = Path.Combine(_imgRoot, fileName);

						// save it
						if (File.Exists(path) == false)
						{
							using (System.Drawing.Image fromUrl = Imaging.GetImageFromURL(link))
								fromUrl.Save(path, System.Drawing.Imaging.ImageFormat.Png);

							LogDebug.WriteLine("imgUrl:: copied web image {0} to {1}/{2}", link, _imgRoot, fileName);
						}

						// return name
						filename = Path.Combine("covers", fileName);

					}
					else
					{
						LogDebug.WriteLine("imgUrl:: return web reference {0}", link);
						filename = link;
					}
				}
			}
			catch (Exception)
			{
				// fall back to the link as given
				filename = link;
			}
			
			return filename;

		}

		// Returns fully qualified path to XML
		public string XmlPath
		{
			get
			{
				return Path.Combine(_catRoot, "catalog.xml");
			}
		}

		// returns path to gen catalog  - used by user code to restore state e.g. OpenDialog box loc 
		public string CatalogFolder
		{
			get
			{
				return _catRoot;
			}
		}

        /// <summary>
        /// Needs catalog.xml already present in the catalog folder and returns the full path of
        /// catalog.html. Besides that page, it also writes catalog_minified.html, the stylesheets,
        /// the scripts when jsIndex is set, and the theme files.
        /// </summary>
        public string ProcessXml(bool classicalMode, bool jsIndex, bool IncludeArtistImage, bool IncludeAlbumInfo, bool IncludeCovers, bool IncludeTracks, bool IncludeRatings, bool OneTrackPerLine, bool ShorterInfo, string title, string theme, bool DeleteXMLandXSLT)
		{
			// Ensure that xml exists prior to executinfg this as generated by xml writer at end of a GenCat call
			if (File.Exists(XmlPath) == false)
				throw new System.Exception("Error - xml file is expected in " + XmlPath + " prior to calling ProcessXml");

			LogDebug.WriteLine("Set Up");

			// xslt
			string xslt = Properties.Resources.catalog_xslt;
			// The placeholder must be replaced before the file is written, because the transform
			// loads the XSLT from disk.
			xslt = xslt.Replace("[Artist]", (classicalMode) ? "Composer" : "Artist");
			CopyUtility.CopyStringToFolder(_catRoot, xslt, "catalog.xslt", true, Encoding.Default);

			// css
			string css = Properties.Resources.catalog_css;
			// copying covers ... cool
			if (IncludeCovers)
			{
				// Covers take the left margin, so links are pushed past them; without covers, only
				// a small indent remains.
				css = css.Replace("<leftEdge>", "136px");
			}
			else
			{
				css = css.Replace("<leftEdge>", "6px");
			}

			if (IncludeArtistImage)
				css = css.Replace("<artistInfoDisplay>", "inline");
			else
				// This means block showing is set to do old style generated centrally - i.e. ShowAuto image makes it show in new style in artistInfo 
				css = css.Replace("<artistInfoDisplay>", "block");

			if (OneTrackPerLine)
			{
				css = css.Replace("<inline-block>", "block");
				css = css.Replace("<inline-block-2>", "block");
			}
			else
			{
				css = css.Replace("<inline-block>", "inline-block");
				css = css.Replace("<inline-block-2>", "inline");
			}

			// Only the covers-only layout fills the album-display-inline markers. Otherwise they
			// stay as plain CSS comments.
			if (IncludeCovers == true && IncludeAlbumInfo == false && IncludeTracks == false)
			{
				// Print area style layout - this is a dubious way of doing things!
				// Keep css comments tags to minimal size to use in Zune ....

				/*<album-display-inline-1*/
				css = css.Replace("/*<album-display-inline-1>*/", "display:inline-block; width:187px; vertical-align:top; margin:0px;");
				/*<album-display-inline-2>*/
				css = css.Replace("/*<album-display-inline-2>*/", "* html .album { display:inline; }  /* for IE 6 */");
				/*<album-display-inline-3>*/
				css = css.Replace("/*<album-display-inline-3>*/", "* + html .album { display:inline; }  /* for IE 7 */");
				/*<album-display-inline-4>*/
				css = css.Replace("/*<album-display-inline-4>*/", "font-size: 10px; line-height:1em;");
				/*<album-display-inline-5>*/
				css = css.Replace("/*<album-display-inline-5>*/", "display:none;");
				/*<album-display-inline-6>*/
				css = css.Replace("/*<album-display-inline-6>*/", "font-size: 10px; line-height:8px; padding:0;");
				/*<album-display-inline-7>*/
				css = css.Replace("/*<album-display-inline-7>*/", "border-bottom:none;");
				/*<album-display-inline-8>*/
				css = css.Replace("/*<album-display-inline-8>*/", "padding:0; margin:4px;");
			}
			
			// With the script index, artist blocks start hidden and the script reveals them.
			if (jsIndex)
				css = css.Replace("<artistDisplay>", "none");
			else
				css = css.Replace("<artistDisplay>", "block"); // always need this

			// Full info shows only without the script index and without the shorter-info option.
			// Every other combination shows the short text with a "more" link.
			if ((jsIndex == false) && (ShorterInfo == false))
			{
				css = css.Replace("<lessInfo>", "none");
				css = css.Replace("<moreInfo>", "inline");
				css = css.Replace("<moreLink>", "none");
			}
			else
			{
				css = css.Replace("<lessInfo>", "inline");
				css = css.Replace("<moreInfo>", "none");
				css = css.Replace("<moreLink>", "inline");
			}


			// Copy theme
			CopyUtility.CopyAllFiles(Path.Combine(catalogThemesFolder, theme), _catRoot, true);

			// Modify css to match any other css includes
			DirectoryInfo dirInfo = new DirectoryInfo(_catRoot);
			// The folder is listed after the theme copy and before catalog.css is written. On a
			// freshly cleared folder, only the theme's stylesheets are found here.
			FileInfo[] themeFile = dirInfo.GetFiles("*.css");
			CopyUtility.CopyStringToFolder(_catRoot, css, "catalog.css", true, Encoding.Default);
						
			// Print css
			CopyUtility.CopyStringToFolder(_catRoot, Properties.Resources.catalog_print, "print.css", true, Encoding.Default);

			// js & Content type of version #defines hide and show of div elements
			// Like CSS copy these in regardless of type so they are not deleteable by the user
			if (jsIndex)
			{
				// catalog.js
				CopyUtility.CopyStringToFolder(_catRoot, Properties.Resources.catalog_js, "catalog.js", true, Encoding.Default);

				// jquery
				CopyUtility.CopyStringToFolder(_catRoot, Properties.Resources.jquery_1_6_4_min, "jquery.js", true, Encoding.Default);
				CopyUtility.CopyStringToFolder(_catRoot, Properties.Resources.jquery_hoverIntent_minified, "jquery.hoverIntent.js", true, Encoding.Default);
			}

			// actions
			LogDebug.WriteLine("Load XSLT");
			XslTransform myXslt = new XslTransform();
			myXslt.Load(Path.Combine(_catRoot, "catalog.xslt"));

			LogDebug.WriteLine("Load XML");
			XPathDocument myXPathDoc = new XPathDocument(XmlPath);

			StringBuilder output = new StringBuilder();
			TextWriter tw = new StringWriter(output);

			LogDebug.WriteLine("Transform");
			myXslt.Transform(myXPathDoc, null, tw);
			tw.Close();

			LogDebug.WriteLine("Modify HTML");
			string html = output.ToString();
			
			// smush in tagged html - and change theme.css to something else
			html = html.Replace("&lt;", "<");
			html = html.Replace("&gt;", ">");
			html = html.Replace("&quot;", "\"");
			html = html.Replace("&amp;", "&");
			html = html.Replace("&apos;", "'");


			if (themeFile.Length > 0)
			{
				// Only the first stylesheet in the listing replaces the theme.css reference in the
				// page.
				html = html.Replace("theme.css", themeFile[0].Name);
			}			

			// optimisations - move xxxHeader divs into a text file that is 'included' at the start of the html - only in idx style
			if (OptimiseForWeb)
			{
				if (jsIndex)
				{
					LogDebug.WriteLine("Optimise HTML");
					try
					{
						// create new HTML with text files included in temp file - create seperate file for each line
						StringBuilder newHtml = new StringBuilder();
						StringBuilder newTemp = new StringBuilder();

						// Track previous line - some items come as empty divs, others as songs etc - this is a pest!
						string prevLine = "";

						// Splitting on '\n' leaves a trailing '\r' on CRLF lines, which the trims
						// below remove.
						string[] fullHtml = html.Split('\n');

						// needs to be accessed outside the loop
						string artistAlbumName = "";
						foreach (string line in fullHtml)
						{
							// A header line starts capturing one artist's block. The block's name
							// is read from prevLine, the last line kept in the main page, taken
							// from just after its first id=" up to the quote that closes it.
							if (line.Contains("<div class=\"artistHeader\">"))
							{
								newTemp = new StringBuilder();
								newTemp.AppendLine(line.Trim().TrimEnd('\r').TrimEnd('\n'));

								// now we have ;  prevLine = <div id="a40fb36590b71ec76b1a91c98855ce7ae5b1c96bHeader" style="display:none" onclick="activateArtist(event);">

								int startArtist = prevLine.IndexOf("id=\"") + 4;
								int EndArtist = prevLine.IndexOf("\"", startArtist);
								artistAlbumName = prevLine.Substring(startArtist, EndArtist - startArtist);
							}
							else if (artistAlbumName != "" && line.Contains("<div class=\"artistFooter\">"))
							{
								newTemp.AppendLine(line.Trim().TrimEnd('\r').TrimEnd('\n'));
								using (StreamWriter outfile = new StreamWriter(Path.Combine(_incRoot, artistAlbumName + ".txt"), false, Encoding.Default))
								{
									outfile.Write(newTemp.ToString());
									outfile.Close();
								}

								artistAlbumName = "";
							}
							else if (artistAlbumName != "")
							{
								// the trim nsures blank lines stripped : change 26/11/10 nuke silly comments and stray whitespace
								newTemp.AppendLine(line.Replace("<!--", "").Replace("-->", "").Trim().TrimEnd('\r').TrimEnd('\n'));
							}
							else
							{
								// prevLine only ever holds lines that stay in the main page;
								// captured lines never update it.
								newHtml.AppendLine(line.TrimEnd('\r'));
								prevLine = line;
							}
						}

						// document without inserted tags
						html = newHtml.ToString();
					}
					catch (Exception err)
					{
						// html is reassigned only after the loop completes, so on any error the
						// page is written unoptimised.
						LogDebug.WriteLine(err.Message);
					}

					LogDebug.WriteLine("Finished optimise");

				}
			}

			LogDebug.WriteLine("Write html");

			StreamWriter sw = new StreamWriter(Path.Combine(_catRoot, "catalog.html"), false, Encoding.Default);
			sw.Write(html);
			sw.Close();

			LogDebug.WriteLine("Write minified HTML");
			StringBuilder minifiedHtml = new StringBuilder();
			string[] htmlLines = html.Split('\n');
			foreach (string line in htmlLines)
			{
				// Lines are joined with no separator, so text that wrapped across lines loses its
				// gap: "foo\n  bar" becomes "foobar".
				minifiedHtml.Append(line.Trim().TrimEnd('\r'));
			}		

			StreamWriter minifiedWriter = new StreamWriter(Path.Combine(_catRoot, "catalog_minified.html"), false, Encoding.Default);
			minifiedWriter.Write(minifiedHtml.ToString());
			minifiedWriter.Close();

			// free up catalog after last save
			html = "";

			LogDebug.WriteLine("Finished");

            // The XML and XSLT are deleted only when both this flag and jsIndex are set.
            if (DeleteXMLandXSLT)
            {
                if (jsIndex)
                {
                    File.Delete(Path.Combine(_catRoot, "catalog.xslt"));
                    File.Delete(Path.Combine(_catRoot, "catalog.xml"));
                }
            }

			return Path.Combine(_catRoot, "catalog.html");

        }

		private string RemoveAccents(string input)
		{
			// FormKD splits an accented letter into its base letter plus a combining mark, and the
			// ASCII encoder with an empty fallback then drops every non-ASCII character, so
			// "Café.jpg" becomes "Cafe.jpg". Characters with no ASCII base vanish entirely.
			var removeAccents = input.Normalize(NormalizationForm.FormKD);
			var encoding = Encoding.GetEncoding(Encoding.ASCII.CodePage, 
				new EncoderReplacementFallback(""),
				new DecoderReplacementFallback(""));
			var bytes = encoding.GetBytes(removeAccents);
			return Encoding.ASCII.GetString(bytes);
		}

		private void SetSharedCatalogFolder(string rootName)
		{
			// CommonMusic holds the all-users music folder. When it is empty, the current user's
			// My Music is used instead.
			RegistryKey regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders");
			object path = Registry.GetValue(regKey.Name, "CommonMusic", "");
			regKey.Close();
					
			if (path.ToString() == "")
				_sharedCatalogParent = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic), rootName);
			else
				_sharedCatalogParent = Path.Combine(path.ToString(), rootName);

			if (Directory.Exists(_sharedCatalogParent) == false)
			{
				Directory.CreateDirectory(_sharedCatalogParent);
			}
		}
    }
}
