/*
 * Grants a component license only when a key line matches both a text read from Photo.dll in the
 * module's directory and a description of this machine's disk drive. GetLicense takes the key from
 * the context's saved key in runtime mode, or else from the first line of a "<type full name>.lic"
 * file, and checks it with IsPhotoValid. IsPhotoValid compares the key with the Photo.dll line and
 * compares that line's text after its first ';' with the string GetPhotoNumber builds through WMI
 * queries. A key accepted from the file is stored back into the context.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.IO;
using System.Management;
using System.Collections; 

namespace BrileTor.SystemFramework {
    public class PhotoProvider : LicenseProvider {
	public class NewPhoto : License {
	  private PhotoProvider owner;
	  private string photo;
	  private string validPhoto;
      
	  public NewPhoto(PhotoProvider owner, string photoin) {
	    this.owner = owner;
	    this.photo = photoin;
	    // IndexOf returns -1 when there is no comma, so the whole key becomes ValidPhoto;
	    // otherwise only the text after the first comma is kept.
	    validPhoto = photoin.Substring(photoin.IndexOf(',') + 1);
	  }
      
	  public override string LicenseKey {
	    get {
	      return "";
	    }
	  }
          
	  public string Photo {
	    get {
	      return photo;
	    }
	  }

	  public string ValidPhoto {
	    get {
	      return validPhoto;
	    }
	  }
          
	  public override void Dispose() {}
	}
        
        public PhotoProvider() {
	}
        
	protected virtual bool IsPhotoValid(string photo, Type type, string strPhoto) {
	  if (photo != null) {
	    // The Photo.dll line must begin with exactly the key's characters, so the key's length
	    // sets how much of that line is compared.
	    string function = strPhoto.Substring(0, photo.Length);
			string serialNo = strPhoto.Substring(strPhoto.IndexOf(';') + 1).Trim();
			string sNo = GetPhotoNumber();

	    // All three checks must hold: the key equals the start of the Photo.dll line, the key
	    // begins with the type's full name followed by " is a licensed component.", and the text
	    // after the line's first ';' equals the drive string.
	    return (photo.CompareTo(function) == 0)
			&& (photo.StartsWith(string.Format("{0} is a licensed component.",type.FullName))) 
			&& (serialNo.CompareTo(sNo) == 0);
	  }
	  
	  return false;
	}

	public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions) {
	  NewPhoto license = null;
			
	  string strPhoto = null;

	  if (context != null) {

	    string moduleFilename = null;
	    if (moduleFilename == null) {
	      moduleFilename = type.Module.FullyQualifiedName;
	    }

	    string dir = Path.GetDirectoryName(moduleFilename);
	    // Read Photo Number
	    string filePhotoNumber = dir + "\\Photo.dll";

	    if (File.Exists(filePhotoNumber)) {
				Stream fsrPhoto = new FileStream(filePhotoNumber, FileMode.Open, FileAccess.Read, FileShare.Read);
				StreamReader	srPhoto = new StreamReader(fsrPhoto);
				strPhoto = srPhoto.ReadLine();
				srPhoto.Close();
	    }
			
	    // In runtime mode a key saved earlier by SetSavedLicenseKey is tried first, so the .lic
	    // file is read only when no valid saved key exists.
	    if (context.UsageMode == LicenseUsageMode.Runtime) {

	      string savedLicenseKey = context.GetSavedLicenseKey(type, null);
					
	      if ((savedLicenseKey != null) && IsPhotoValid(savedLicenseKey, type, strPhoto)) {
		license = new NewPhoto(this, savedLicenseKey);
	      }
	    }


	    if (license == null) {

	      ITypeResolutionService trs = null;
	      if (context != null) {
		trs = (ITypeResolutionService)context.GetService(typeof(ITypeResolutionService));
		if (trs != null) {
		  moduleFilename = trs.GetPathOfAssembly(type.Assembly.GetName());
		}
	      }

	      string file = dir + "\\" + type.FullName + ".lic";
	      if (File.Exists(file)) {
					Stream fsr = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read);
					StreamReader	sr = new StreamReader(fsr);
 		string strLicense = sr.ReadLine();
		sr.Close();

		if (IsPhotoValid(strLicense, type, strPhoto)) {
		  license = new NewPhoto(this, strLicense);
		}
	      }
	      // Saving the accepted key lets later runtime requests find it without reading the .lic
	      // file.
	      if (license != null) {
		context.SetSavedLicenseKey(type, license.Photo); 
	      }
	    }
	  }
	  return license;
	}
        
		private string GetPhotoNumber()
		{
			ArrayList HDCollection = new ArrayList();
			ManagementObjectSearcher query = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive");
						
			foreach (ManagementObject drive in query.Get())
			{
				HardDrive hd = new HardDrive();
				hd.Model = drive["Model"].ToString().Trim();
				hd.Type = drive["InterfaceType"].ToString().Trim();

				HDCollection.Add(hd);
			}

			// Drives from the first query are paired with media by enumeration position i, so the
			// Nth physical medium is matched with the Nth disk drive.
			query = new ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMedia");
			int i = 0;
			foreach (ManagementObject drive in query.Get())
			{
				HardDrive hd = (HardDrive)HDCollection[i];
				if (drive["SerialNumber"] != null)
				{
					System.Text.StringBuilder strBuilder = new System.Text.StringBuilder();

					strBuilder.Append(hd.Model).Append("; ");
					strBuilder.Append(hd.Type).Append("; ");
					strBuilder.Append(drive ["SerialNumber"].ToString().Trim());

					// Returns for the first medium with a serial number, as "Model; InterfaceType;
					// Serial", e.g. "M; IDE; 123".
					return strBuilder.ToString();
				}

				i++;
			}

			return null;
		}
        
		/// <summary>
		/// Carries Model and InterfaceType from the disk drive query until they are paired with a
		/// serial number.
		/// </summary>
		internal class HardDrive
		{
			private string model = null;
			private string type = null;
			private string serialNo = null;

			public string Model
			{
				get { return model; }
				set { this.model = value; }
			}
			
			public string Type
			{
				get { return type; }
				set { this.type = value; }
			}
			
			public string SerialNo
			{
				get { return serialNo; }
				set { this.serialNo = value; }
			}
		}
	}
}
