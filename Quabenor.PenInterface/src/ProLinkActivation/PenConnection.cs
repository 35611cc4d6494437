using System;
using System.Security.Cryptography;

using Quabenor.DesktopSDK.PenComm;
using Quabenor.DesktopSDK.PenComm.Interop;

namespace ProLinkActivation
{
		public class PenConnection {
				static PenConnection instance;
				/// <summary>
				/// This class is a singleton.  Use the static getInstance function to retrieve it.
				/// </summary>
				/// <returns></returns>
				public static PenConnection getInstance()
				{
						if (instance == null)
						{
								instance = new PenConnection();
						}
						return instance;
				}

        lanmeRel.Logger logger;

        /// <summary>
        /// Receives the activation code for a pen and stores it in the pen
        /// as its custom service registration.
        /// </summary>
        /// <param name="code">Activation code, or null if none was issued.</param>
        /// <param name="userdata">The pen to activate.</param>
        private void activationCallback( byte[] code, Object userdata )
				{
            Smartpen pen = (Smartpen) userdata;

            if(code != null && pen != null)
            {
                if (pen.PropertySet(PenAPI.PenPropertyKeys.PENPROPERTYKEY_CUSTOM_SERVICE_REGISTRATION, code))
                {
                    logger.WriteLine("Pen successfully activated");
                }
                else
                {
                    logger.WriteLine("Failure to install valid license in pen");
                }
            }
            else
            {
                logger.WriteLine("License key expired, invalid or inactive");
            }
				}

        static string GetBase30(int val, int chars)
        {
            string result = "";
            string lookup = "ABCDEFGHJKMNPQRSTUWXYZ23456789";
            for (int i = 0; i < chars; i++)
            {
                result = lookup[val % 30] + result;
                val /= 30;
            }
            return result;
        }

        static string GetPenSerial(ulong penid)
        {
           
            ulong mod = penid % 877;
            return GetBase30((int)(penid >> 32), 3) + "-" + GetBase30((int)((penid & 0xffffffff) / 27000), 3) + "-" + GetBase30((int)penid, 3) + "-" + GetBase30((int)mod, 2);
        }

        public void setLogger(lanmeRel.Logger logger)
        {
            this.logger = logger;
        }
		}
}
