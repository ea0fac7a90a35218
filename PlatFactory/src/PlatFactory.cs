/*
 * Builds a Platform for a driver type, either from a PlatParameter directly or by loading a
 * parameter file whose driver-type string is parsed into Enum_DriverType and passed to the first
 * overload. Every failure path returns null.
 */
using PlatDriver;
using Pulse;
using StewartPlat;
using System;
using Seltara;

namespace Common
{
    public class PlatFactory
    {
        public static Platform CreatPlatform(Enum_DriverType mototype, PlatParameter pa)
        {
            Platform pf = null;
            switch (mototype)
            {
                // AutoSearch and any unlisted value leave pf null, so callers must check for null.
                case Enum_DriverType.AutoSearch:
                    break;
                case Enum_DriverType.Seltara:
                    pf = new SeltaraPlatform(pa);                    
                    break;
                case Enum_DriverType.Pulse:
                    pf = new PulsePlatform(pa);
                    
                    break;
                case Enum_DriverType.NIC:  
                    pf=new IMC6xET(pa);
                    break;
            }
            return pf;
        }

        /// <summary>
        /// 常用的创建平台的方法
        /// </summary>
        public static Platform CreatPlatform(string platfile)
        {
            try
            {
                PlatParameter pa = PlatParameter.LoadFile(platfile) ; 
                if (pa == null) return null ;                
                // An unknown or mismatched-case name makes Enum.Parse throw, which the catch below
                // turns into null.
                Enum_DriverType mototype = (Enum_DriverType)Enum.Parse(typeof(Enum_DriverType), pa.PlatDriverType);
                return CreatPlatform(mototype, pa) ;
            }
            catch {
                // Exceptions from loading, parsing or a platform constructor all end here as null.
                return null ; 
            }
            
        }

    }
}
