using System.Collections.Generic;
using System;
using System.Text.RegularExpressions;
using System.Globalization;
using System.IO;
using System.Threading;
using IniParser.Model;
using RemoteSupportCommon.Settings;

namespace RemoteSupportCommon
{
    public class Lang:IComparable
    {
        private static Dictionary<string, Lang> _langs;
        private static IniData _defaultData;
        private static IniData _langData;
        
        public string Name;
        public string Code;

        
        
        private Lang(string name, string code)
        {
            this.Name = name;
            this.Code = code;

        }
        
        public static Dictionary<String, Lang> AvailableLangs
        {
            get
            {
                if (Lang._langs == null)
                {
                    Lang._langs = new Dictionary<string, Lang>{};

                    if (Directory.Exists("langs"))
                    {
                        string[] langs = Directory.GetFiles("langs", "lang.*.ini", SearchOption.TopDirectoryOnly);

                        foreach (string path in langs)
                        {
                            try
                            {
                                Regex exp = new Regex("lang\\.([a-zA-Z\\-]+)\\.ini");
                                string code = exp.Match(path).Groups[1].Value;
                                string name = System.Globalization.CultureInfo.GetCultureInfoByIetfLanguageTag(code).NativeName;
                                name = char.ToUpper(name[0]) + name.Substring(1);
                                Lang._langs.Add(code, new Lang(name, code));
                            }
                            catch (Exception)
                            {

                            }
                           
                        }
                    }
                    
                }
                return Lang._langs;
            }
        }
        
        public static String Current
        {
            get { return _getCurrentLang(); }
            set
            {
                GlobalSettings.Lang = value;
                Lang._langData = null;
            }
        }
        
        
        private static String _getCurrentLang()
        {


            var lang = GlobalSettings.Lang;
            var langIetf = lang;
            
            
            if (String.IsNullOrEmpty(lang)==true || !Lang.AvailableLangs.ContainsKey(lang))
            {
                //Sets to the user culture
                langIetf = Thread.CurrentThread.CurrentCulture.IetfLanguageTag;
                if (!Lang.AvailableLangs.ContainsKey(langIetf))
                {
                    if (Thread.CurrentThread.CurrentCulture.Parent!=null)
                    {
                        langIetf = Thread.CurrentThread.CurrentCulture.Parent.IetfLanguageTag;
                    }
                }
                
            }
            
            if (!Lang.AvailableLangs.ContainsKey(langIetf))
            {
                langIetf = Lang._getDefaultLang();
            }
            
            return langIetf;
        }
        
        private static String _getDefaultLang()
        {
            return "en";
        }
        
        
        private static IniData _getData(String isoLanguageName)
        {
            
            var path = Path.Combine("langs", "lang." + isoLanguageName + ".ini");
            
            if (System.IO.File.Exists(path) == false)
            {
                path = Path.Combine("langs", "lang.en.ini");
                if (System.IO.File.Exists(path) == false)
                {
                    return new IniData();
                }
                
            }
             
            var parser = new IniParser.FileIniDataParser();
            return  parser.ReadFile(path); 
        }
        
        
        public static String Translate(string section, String name)
        {
            
            //Sets default langdata

            if (Lang._defaultData ==null)
            {
                Lang._defaultData=Lang._getData(Lang._getDefaultLang());
            }
            
           

            if (Lang._langData == null)
            {
                Lang._langData=Lang._getData(Lang._getCurrentLang());
            }
            
            //Sets default value
            var value = name.ToUpper();
            
            //Sets langdata translated message
            if(Lang._langData[section] != null && Lang._langData[section][name] != null)
            {
                value = Lang._langData[section][name];
                
            }
            else if (Lang._defaultData[section]!=null && Lang._defaultData[section][name]!=null)
            {
                value = Lang._defaultData[section][name];
                
            }
            
            return value;
            
        }

        public override string ToString()
        {
            return this.Name;
        }

        public int CompareTo(Object obj)
        {
            if (!(obj is Lang))
                throw new ArgumentException();

            return this.Name.CompareTo(((Lang) obj).Name);
        }
        
    }
}
