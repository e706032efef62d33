/*
 * Wraps the drasaNia.xml settings file. The constructor loads it once, each property reads its
 * node under /drasaNia/user or /drasaNia/database by XPath, and most setters write the node and
 * then save the whole document at once. A missing node makes both getter and setter throw
 * NullReferenceException, so the file must already contain every element used. addXmlElement and
 * checkXmlElement let callers add and test elements, though adding alone writes nothing to disk.
 */
using System.Windows.Forms;
using System.Xml;
namespace DrasaNia
{
	public class drasaNiaXml
	{
		#region Variables
		private XmlDocument myDocument;
		private XmlElement myDocumentElement;
		/// <summary>
		/// A relative name, so loading and every save resolve against the process's current
		/// directory.
		/// </summary>
		private string myDocumentName = "drasaNia.xml";
		#endregion Variables
		#region Methods
		#region constructor
		public drasaNiaXml()
		{
			// Only XmlException is caught, so a missing file still throws out of the constructor.
			// After malformed XML, myDocumentElement stays null and every later member throws.
			try
			{
				myDocument = new XmlDocument();
				myDocument.Load(myDocumentName);
				myDocumentElement = myDocument.DocumentElement;
			}
			catch (System.Xml.XmlException)
			{
			}
		}
		#endregion constructor
		
		#region addXmlElement()
		public void addXmlElement(string section, string param, string value)
		{
			XmlElement newElement = myDocument.CreateElement(param);
			// The section element must already exist; otherwise SelectSingleNode returns null and
			// the append throws. The new element stays in memory until some setter saves.
			myDocumentElement.SelectSingleNode("/drasaNia/" + section).AppendChild(newElement);
			newElement.InnerText = value;
		}

		public void addXmlElement(string section, string param)
		{
			addXmlElement(section, param, "");
		}
		#endregion addXmlElement()
		
		#region exists Element Methods
		/// <summary>
		/// param may itself be a relative path such as a/b, since it is joined into the XPath
		/// expression.
		/// </summary>
		public bool checkXmlElement(string section, string param)
		{
			if (myDocumentElement.SelectSingleNode("/drasaNia/" + section + "/" + param) == null)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Unlike the two-argument overload, this matches an element of that name at any depth
		/// below the root, not only directly under it.
		/// </summary>
		public bool checkXmlElement(string section)
		{
			// GetElementsByTagName returns an empty list, never null, for a missing section.
			if (myDocumentElement.GetElementsByTagName(section).Count == 0)
			{
				return false;
			}
			return true;
		}
		#endregion exists Element Methods
		#endregion Methods
		#region Properties
		#region user
		public string DRASANIA_USER_NAME
		{
			get
			{
				// Values of 12 or more characters are cut to their first 11, so a 14-character
				// name returns 11. The setter stores the full text unchanged.
				string returnValue = myDocumentElement.SelectSingleNode("/drasaNia/user/name").InnerText;
				// sicher gehen, dass Name nicht länger als 11 Zeichen!
				if (returnValue.Length < 12)
				{
					return returnValue;
				}
				else
				{
					return returnValue.Substring(0, 11);
				}
			}
			set
			{
				// Each setter saves the entire document, so it also persists anything added by
				// addXmlElement or set through the host setter since the last save.
				myDocumentElement.SelectSingleNode("/drasaNia/user/name").InnerText = value;
				myDocument.Save(myDocumentName);
			}
		}

		public string DRASANIA_USER_PASSWORD
		{
			get
			{
				// Same 11-character cut as the name; the stored text may be longer.
				string returnValue = myDocumentElement.SelectSingleNode("/drasaNia/user/password").InnerText;
				// sicher gehen, dass Passwort nicht länger als 11 Zeichen!
				if (returnValue.Length < 12)
				{
					return returnValue;
				}
				else
				{
					return returnValue.Substring(0, 11);
				}
			}
			set
			{
				myDocumentElement.SelectSingleNode("/drasaNia/user/password").InnerText = value;
				myDocument.Save(myDocumentName);
			}
		}

		public ushort DRASANIA_USER_PORT
		{
			get
			{
				// ushort.Parse throws on non-numeric text or numbers above 65535.
				return ushort.Parse(myDocumentElement.SelectSingleNode("/drasaNia/user/port").InnerText);
			}
			set
			{
				myDocumentElement.SelectSingleNode("/drasaNia/user/port").InnerText = value.ToString();
				myDocument.Save(myDocumentName);
			}
		}

		public int DRASANIA_USER_BUFFERSIZE
		{
			get
			{
				// int.Parse throws FormatException on non-numeric text; nothing bounds the size.
				return int.Parse(myDocumentElement.SelectSingleNode("/drasaNia/user/buffersize").InnerText);
			}
			set
			{
				myDocumentElement.SelectSingleNode("/drasaNia/user/buffersize").InnerText = value.ToString();
				myDocument.Save(myDocumentName);
			}
		}
		
		public string DRASANIA_USER_EXTERNALIP
		{
			get
			{
				return myDocumentElement.SelectSingleNode("/drasaNia/user/externalip").InnerText;
			}
			set
			{
				myDocumentElement.SelectSingleNode("/drasaNia/user/externalip").InnerText = value;
				myDocument.Save(myDocumentName);
			}
		}

		public int DRASANIA_USER_UPDATERATE
		{
			get
			{
				// Any stored value below 500, negatives included, reads as 500: 100 gives 500 and
				// 2500 stays 2500. The setter stores the raw number. drasaNiaServer derives its
				// keep-alive length from this value.
				int returnValue = int.Parse(myDocumentElement.SelectSingleNode("/drasaNia/user/updaterate").InnerText);
				// Wert nicht kleiner als 500 ms!
				if (returnValue < 500)
				{
					return 500;
				}
				else
				{
					return returnValue;
				}
			}
			set
			{
				myDocumentElement.SelectSingleNode("/drasaNia/user/updaterate").InnerText = value.ToString();
				myDocument.Save(myDocumentName);
			}
		}
		
		public string DRASANIA_USER_UPDATECLIENTSRC
		{
			get
			{
				return myDocumentElement.SelectSingleNode("/drasaNia/user/updateclientsrc").InnerText;
			}
			set
			{
				myDocumentElement.SelectSingleNode("/drasaNia/user/updateclientsrc").InnerText = value;
				myDocument.Save(myDocumentName);
			}
		}

		public string DRASANIA_USER_UPDATECLIENTDST
		{
			get
			{
				return myDocumentElement.SelectSingleNode("/drasaNia/user/updateclientdst").InnerText;
			}
			set
			{
				myDocumentElement.SelectSingleNode("/drasaNia/user/updateclientdst").InnerText = value;
				myDocument.Save(myDocumentName);
			}
		}
		
		public string DRASANIA_USER_UPDATECLIENTHOST
		{
			get
			{
				return myDocumentElement.SelectSingleNode("/drasaNia/user/updateclienthost").InnerText;
			}
			set
			{
				myDocumentElement.SelectSingleNode("/drasaNia/user/updateclienthost").InnerText = value;
				myDocument.Save(myDocumentName);
			}
		}

		public string DRASANIA_USER_UPDATECLIENTINFO
		{
			get
			{
				return myDocumentElement.SelectSingleNode("/drasaNia/user/updateclientinfo").InnerText;
			}
			set
			{
				myDocumentElement.SelectSingleNode("/drasaNia/user/updateclientinfo").InnerText = value;
				myDocument.Save(myDocumentName);
			}
		}
		
		public string DRASANIA_USER_UPDATECLIENTEXE
		{
			get
			{
				return myDocumentElement.SelectSingleNode("/drasaNia/user/updateclientexe").InnerText;
			}
			set
			{
				myDocumentElement.SelectSingleNode("/drasaNia/user/updateclientexe").InnerText = value;
				myDocument.Save(myDocumentName);
			}
		}

		public string DRASANIA_USER_GAMEPATH
		{
			get
			{
				return myDocumentElement.SelectSingleNode("/drasaNia/user/gamepath").InnerText;
			}
			set
			{
				myDocumentElement.SelectSingleNode("/drasaNia/user/gamepath").InnerText = value;
				myDocument.Save(myDocumentName);
			}
		}

		public bool DRASANIA_USER_DEBUG
		{
			get
			{
				// bool.Parse accepts True or False in any case, and the setter writes
				// value.ToString(), so a written value reads back.
				return bool.Parse(myDocumentElement.SelectSingleNode("/drasaNia/user/debug").InnerText);
			}
			set
			{
				myDocumentElement.SelectSingleNode("/drasaNia/user/debug").InnerText = value.ToString();
				myDocument.Save(myDocumentName);
			}
		}

		public bool DRASANIA_USER_GEOLOCATION
		{
			get
			{
				return bool.Parse(myDocumentElement.SelectSingleNode("/drasaNia/user/geolocation").InnerText);
			}
			set
			{
				myDocumentElement.SelectSingleNode("/drasaNia/user/geolocation").InnerText = value.ToString();
				myDocument.Save(myDocumentName);
			}
		}

        public string DRASANIA_USER_CONQUER
        {
            get
            {
                return myDocumentElement.SelectSingleNode("/drasaNia/user/conquer").InnerText;
            }
            set
            {
                myDocumentElement.SelectSingleNode("/drasaNia/user/conquer").InnerText = value;
                myDocument.Save(myDocumentName);
            }
        }

        public string DRASANIA_USER_VERSION
        {
            get
            {
                return myDocumentElement.SelectSingleNode("/drasaNia/user/version").InnerText;
            }
            set
            {
                myDocumentElement.SelectSingleNode("/drasaNia/user/version").InnerText = value;
                myDocument.Save(myDocumentName);
            }
        }
		#endregion user
		
		#region database
		public string DRASANIA_DATABASE_HOST
		{
			get
			{
				return myDocumentElement.SelectSingleNode("/drasaNia/database/host").InnerText;
			}
			set
			{
				// The change stays in memory and reaches disk only when a later setter saves the
				// whole document.
				myDocumentElement.SelectSingleNode("/drasaNia/database/host").InnerText = value;
				// not save on purpose
			}
		}
		#endregion database
	#endregion Properties
	}
}
