using System;

namespace Pismire
{
    public class AssemblyInfo
    {
        public const string Title = "Pismire 1.0 Bate1 Build070719";
        public const string Description = "";
        public const string Company = "Braletro";
        public const string Copyright = "版权所有 (C) Pismire 2006-2007";
        public const string Product = "Pismire";
        public const string Trademark = "";
        public const string Culture = "";

        public const bool ComVisible = false;
        public const string Guid = "5c8f3464-8124-4f34-9f78-b9dfc61ce5b9";

        public const string AssemblyVersion = "1.0";
        public const string AssemblyVersionByBraletro = "1.0";
        public const string AssemblyFileVersion = "1.0";
        public const string URL = "http://www.Braletro.example";
    }
}
