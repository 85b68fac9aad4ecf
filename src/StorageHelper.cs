using UnityEngine;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

// Main
public class StorageHelper
{
	// SAVE DATA
	public static void SaveData<T>(string fileName, object data)
	{
		try
		{
			BinaryFormatter bf = new BinaryFormatter();

			// Create file path
			string fileNamePath = Application.persistentDataPath + "/" + fileName + ".gd"; 

			// Check exists
			if (File.Exists(fileNamePath))
			{
				// Serialize first, so a failure leaves the saved file as it was
				MemoryStream buffer = new MemoryStream();
				bf.Serialize(buffer, (T)data);

				// Write data
				using (FileStream file = File.Open(fileNamePath, FileMode.Truncate))
				{
					buffer.WriteTo(file);

					// Close
					file.Close ();

					// Log
					UILogView.Log("[SaveData] Done: " + fileName + " " + System.DateTime.Now + "\n" + fileNamePath);
				}
			}
			else
			{
				// Write data
				using (FileStream file = File.Create(fileNamePath))
				{
					// Serialize
					bf.Serialize(file, (T)data);

					// Close
					file.Close ();

					// Log
					UILogView.Log("[SaveData] Done: " + fileName + "\n" + fileNamePath);
				}
			}
		}
		catch(System.Exception e)
		{
			UILogView.LogError("[SaveData] Exception: " + fileName + " " + e.Message, false);
		}
		finally
		{
			// Release resources
			System.GC.Collect();
			System.GC.WaitForPendingFinalizers();
			System.GC.Collect();
		}
	}

	// LOAD
	public static object LoadData<T>(string fileName)
	{
		try
		{
			// Prepare
			T result = default(T);

			// Init variable
			string fileNamePath = Application.persistentDataPath + "/" + fileName + ".gd";

			// Check exists
			if (File.Exists(fileNamePath))
			{
				// Create binary formatter
				BinaryFormatter bf = new BinaryFormatter();

				// Read data
				using (FileStream file = File.Open(fileNamePath, FileMode.Open))
				{
					// Deserialize
					result = (T)bf.Deserialize(file);

					// Close
					file.Close();

					// Log
					UILogView.Log("[LoadData] Done: " + fileName);
				}

				return result;
			}
			else
			{
				// Log
				UILogView.LogError("[LoadData] Error " + fileName + " NOT found", false);
				
				return null;
			}
		}
		catch (System.Exception e)
		{
			UILogView.LogError("[LoadData]: Exception: " + fileName + " " + e.Message, false);

			return null;
		}
		finally
		{
			// Release resources
			System.GC.Collect();
			System.GC.WaitForPendingFinalizers();
			System.GC.Collect();
		}
	}
}
