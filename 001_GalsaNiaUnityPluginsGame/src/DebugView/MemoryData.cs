/*
 * Counts and sizes every Unity object found by Resources.FindObjectsOfTypeAll, sorted into
 * MemoryDataType categories by GetType. RefreshData only counts, and builds the text that Print
 * shows, including the change since the previous refresh. DumpData also measures each object and
 * writes a per-scene .log report. CollectSceneData fills the same totals without writing anything.
 * DumpDataCsv appends one semicolon-separated row from whatever totals the object already holds,
 * so it reports the last DumpData or CollectSceneData. TypeCount, TypeMemory, Total, TotalMem and
 * UsedTypes are shared by all of these and reused between calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GalsaNia.UnityPlugins.Game.SceneChange;
using UnityEngine;
using Object = UnityEngine.Object;

namespace GalsaNia.UnityPlugins.Game.DebugView {
    class MemoryData {
        public string Scene { get; set; }
        public int Total { get; set; }
        public long TotalMem { get; set; }

        public SortedDictionary<MemoryDataType, int> OldTypeCount { get; set; }
        public SortedDictionary<MemoryDataType, int> TypeCount { get; set; }
        public SortedDictionary<MemoryDataType, long> TypeMemory { get; set; }
        public Dictionary<string, int> UsedTypes { get; set; }

	    /// <summary>
	    /// Text summary built by RefreshData and drawn by Print; it stays empty until the first
	    /// refresh.
	    /// </summary>
	    private string dataString = "";

        public MemoryData() {
            OldTypeCount = new SortedDictionary<MemoryDataType, int>();
            TypeCount = new SortedDictionary<MemoryDataType, int>();
            TypeMemory = new SortedDictionary<MemoryDataType, long>();
            UsedTypes = new Dictionary<string, int>();
        }

		/// <summary>
		/// Leaves OldTypeCount and UsedTypes alone. Because TypeCount is emptied, the next
		/// RefreshData has nothing to compare against and shows no change column.
		/// </summary>
		public void Clear() {
			Scene = "";
			Total = 0;
			TotalMem = 0;
			TypeCount.Clear();
			TypeMemory.Clear();
		}

		public void RefreshData(string sceneName) {
			Debug.Log("refresh!");
			Scene = sceneName;

		    Object[] rootObjects = Resources.FindObjectsOfTypeAll(typeof(Object));
			Total = rootObjects.Length;

		    // The old dictionary is kept by reference and a fresh one is built, so OldTypeCount
		    // holds the previous refresh's counts for the diff below.
		    OldTypeCount = TypeCount;
		    TypeCount = new SortedDictionary<MemoryDataType, int>();

		    foreach (Object obj in rootObjects) {
			    MemoryDataType type = GetType(obj);
				if (!TypeCount.ContainsKey(type)) {
					TypeCount.Add(type, 0);
				}
				TypeCount[type]++;
			}

			dataString = "";
			foreach(KeyValuePair<MemoryDataType, int> pair in TypeCount) {
				// Each line is the count padded to four digits, a tab, then the category. For
				// example, 12 meshes after 10 give "0012\tMesh\t2". A category that is new or
				// unchanged gets no third field.
				dataString += pair.Value.ToString("0000") + "\t" + pair.Key;
				if (OldTypeCount.ContainsKey(pair.Key) && pair.Value - OldTypeCount[pair.Key] != 0) {
					dataString += "\t" + (pair.Value - OldTypeCount[pair.Key]);
				}
				dataString += "\n";
			}
		}

	    public void DumpData(string sceneName, string path) {
		    Scene = sceneName;

		    // Counts and sizes are rebuilt from scratch. UsedTypes is not cleared, so its per-type
		    // counts add up across dumps.
		    TypeCount.Clear();
			TypeMemory.Clear();

			Object[] rootObjects = Resources.FindObjectsOfTypeAll(typeof(Object));

			SortedDictionary<MemoryDataType, List<MemoryDataSet>> dumpDataMap = new SortedDictionary<MemoryDataType, List<MemoryDataSet>>();
			Total = 0;
			TotalMem = 0;

			foreach (Object obj in rootObjects) {
				MemoryDataSet data = new MemoryDataSet();
				data.Type = GetType(obj);
				data.Name = obj.name;
				data.Id = obj.GetInstanceID();
				data.TypeName = obj.GetType().FullName;
				// GetRuntimeMemorySize gives an int byte size per object; sizes are summed into
				// long totals so large scenes do not overflow.
				data.Size = Profiler.GetRuntimeMemorySize(obj);

			    // The first object of a category adds its list and zero entries in TypeMemory and
			    // TypeCount together, so the three maps always share the same keys.
			    if (!dumpDataMap.ContainsKey(data.Type)) {
				    dumpDataMap.Add(data.Type, new List<MemoryDataSet>());
				    TypeMemory.Add(data.Type, 0);
				    TypeCount.Add(data.Type, 0);
			    }

				dumpDataMap[data.Type].Add(data);
				TypeMemory[data.Type] += data.Size;
				TypeCount[data.Type]++;

				if (!UsedTypes.ContainsKey(data.TypeName)) {
					UsedTypes.Add(data.TypeName, 1);
				} else {
					UsedTypes[data.TypeName]++;
				}

				Total++;
				TotalMem += data.Size;
			}

			// Writes "<scene>.log" inside path. An empty path gives a bare file name, which
			// resolves against the process working directory.
			StreamWriter writer = File.CreateText(Path.Combine(path, sceneName + ".log"));

			writer.WriteLine(sceneName);
			writer.WriteLine("--");

			writer.WriteLine();
			writer.WriteLine(GetMemString(TotalMem) + "\t" + Total + "\t Total");

			foreach (KeyValuePair<MemoryDataType, long> pair in TypeMemory) {
				// One line per category, in enum order because the map is sorted: size, its share
				// of the total as a percentage with a comma decimal, object count, then the
				// category name.
				writer.WriteLine(GetMemString(pair.Value) + "\t" + GetPercentString(pair.Value, TotalMem) + "\t" + TypeCount[pair.Key] + "\t" + pair.Key);
			}

			writer.WriteLine();
			writer.WriteLine("MonoUsedSize:\t" + GetMemString(Profiler.GetMonoUsedSize()));
			writer.WriteLine("MonoHeapSize:\t" + GetMemString(Profiler.GetMonoHeapSize()));
			writer.WriteLine("Total Alloc:\t" + GetMemString(Profiler.GetTotalAllocatedMemory()));
			writer.WriteLine("Total Reserved\t" + GetMemString(Profiler.GetTotalReservedMemory()));
			writer.WriteLine("Total Unused R:\t" + GetMemString(Profiler.GetTotalUnusedReservedMemory()));


			writer.WriteLine();
			writer.WriteLine("#### TYPES ####");

			List<KeyValuePair<string, int>> usedTypes = UsedTypes.ToList();
			// Multiplying the comparison by -1 reverses it, so the most frequent concrete type
			// names come first.
			usedTypes.Sort((firstPair, nextPair) => {
				return firstPair.Value.CompareTo(nextPair.Value) * -1;
			});
			foreach (KeyValuePair<string, int> typePair in usedTypes) {
				writer.WriteLine(typePair.Value.ToString("0000") + "\t" + typePair.Key);
			}

			writer.WriteLine();

			foreach (KeyValuePair<MemoryDataType, List<MemoryDataSet>> type in dumpDataMap) {

				writer.WriteLine("#### " + type.Key + " ####");

				// Uses MemoryDataSet.CompareTo, which puts the largest objects first; percentages
				// on each line are relative to that category's own total.
				type.Value.Sort();
				long total = TypeMemory[type.Key];

				foreach(MemoryDataSet set in type.Value) {
					// Unnamed objects are written as "-" so the tab-separated columns never end in
					// an empty field.
					writer.WriteLine(GetMemString(set.Size) + "\t" + GetPercentString(set.Size, total) + "\t" + set.TypeName + "\t" + (String.IsNullOrEmpty(set.Name) ? "-" : set.Name));
				}

				writer.WriteLine();
			}

			writer.Close();
			Debug.Log("Dump created!");
		}

		/// <summary>
		/// Fills TypeCount, TypeMemory and TotalMem the same way DumpData does, but leaves Scene
		/// and UsedTypes untouched and writes no file.
		/// </summary>
		public void CollectSceneData() {
			TotalMem = 0;
			TypeCount.Clear();
			TypeMemory.Clear();

			UnityEngine.Object[] memoryPool = Resources.FindObjectsOfTypeAll(typeof(UnityEngine.Object));
			foreach (UnityEngine.Object memItem in memoryPool) {
				int size = Profiler.GetRuntimeMemorySize(memItem);

				MemoryDataType type = GetType(memItem);
				if (!TypeCount.ContainsKey(type)) {
					TypeCount.Add(type, 1);
				} else {
					TypeCount[type] += 1;
				}

				if (!TypeMemory.ContainsKey(type)) {
					TypeMemory.Add(type, size);
				} else {
					TypeMemory[type] += size;
				}

				TotalMem += size;
				Total += 1;
			}

		}

		/// <summary>
		/// Appends one line to filename, creating the file if it is missing. Fields end in ';' and
		/// numbers use ',' decimals. Outside debug builds only the scene and load-time fields are
		/// written.
		/// </summary>
		internal void DumpDataCsv(string sceneName, string loadtime, string filename) {
			StreamWriter writer = new StreamWriter(File.Open(filename, FileMode.Append, FileAccess.Write));
			writer.Write(sceneName + ";");
			writer.Write(loadtime + ";");

			if(Debug.isDebugBuild) {
				writer.Write(GetMbMemString(Profiler.GetMonoUsedSize()) + ";");
				writer.Write(GetMbMemString(Profiler.GetMonoHeapSize()) + ";");
				writer.Write(GetMbMemString(Profiler.GetTotalAllocatedMemory()) + ";");
				writer.Write(GetMbMemString(Profiler.GetTotalUnusedReservedMemory()) + ";");
				writer.Write(GetMbMemString(Profiler.GetTotalReservedMemory()) + ";");

				writer.Write(Total + ";");
				writer.Write(GetMbMemString(TotalMem) + ";");

				// One column per MemoryDataType, in enum declaration order, so every row lines up
				// under the same headings.
				foreach (MemoryDataType type in Enum.GetValues(typeof(MemoryDataType))) {
					if (TypeCount.ContainsKey(type)) {
						if(Debug.isDebugBuild) {
							writer.Write(GetMbMemString(TypeMemory[type]) + ";");
						}
					} else {
						// A missing type writes one empty field, as a present one writes one,
						// so column counts stay the same across rows.
						writer.Write(";");
					}
				}
			}
			writer.WriteLine();

			writer.Close();
		}

        /// <summary>
        /// The order of checks decides the category, because each test also matches subclasses. The
        /// name "AudioManager" wins over any type. RenderTexture is tested before its base Texture,
        /// and MonoBehaviour before Component, so scripts count as Script and not Components.
        /// Anything that matches no test is Other.
        /// </summary>
        MemoryDataType GetType(Object obj) {
            if (obj.name == "AudioManager") {
                return MemoryDataType.AudioManager;
            }
            if (IsType<Mesh>(obj)) {
                return MemoryDataType.Mesh;
            }
            if (IsType<RenderTexture>(obj)) {
                return MemoryDataType.RenderTexture;
            }
            if (IsType<Texture>(obj)) {
                return MemoryDataType.Texture;
            }
            if (IsType<AudioClip>(obj)) {
                return MemoryDataType.Audio;
            }
            if (IsType<AnimationClip>(obj)) {
                return MemoryDataType.Animation;
            }
			if(IsType<Behaviours.AnimationReference>(obj)) {
				return MemoryDataType.AnimationReference;
			}
            if (IsType<Material>(obj)) {
                return MemoryDataType.Materials;
            }
            if (IsType<Shader>(obj)) {
                return MemoryDataType.Shader;
            }
            if (IsType<MonoBehaviour>(obj)) {
                return MemoryDataType.Script;
            }
            if (IsType<AssetBundle>(obj)) {
                return MemoryDataType.AssetBundle;
            }
            if (IsType<GameObject>(obj)) {
                return MemoryDataType.GameObject;
            }
            if (IsType<ScriptableObject>(obj)) {
                return MemoryDataType.ScriptableObject;
            }
            if (IsType<Component>(obj)) {
                return MemoryDataType.Components;
            }
            return MemoryDataType.Other;
        }

        /// <summary>
        /// True when obj is a T or derives from T.
        /// </summary>
        bool IsType<T>(Object obj) {
            return obj is T || obj.GetType().IsSubclassOf(typeof(T));
        }

        internal void Print() {
            GUILayout.Label("Scene: " + Scene);
            GUILayout.Label("Total: " + Total);

			GUILayout.Label(dataString);
		}

        public string GetMemString(MemoryDataType type){
			return GetMemString(TypeMemory[type]);
        }

        internal string GetPercentString(MemoryDataType type) {
            return GetPercentString(TypeMemory[type], TotalMem);
        }

        /// <summary>
        /// Sizes below 1024 are bytes; below 1024*1024 they are kilobytes; anything larger is
        /// megabytes, with three decimals. For example, 500 gives "500 b", 1536 gives "1.500 kb"
        /// and 3145728 gives "3.000 mb".
        /// </summary>
        string GetMemString(long value){
            if(value < 1024){
                return value + " b";
            }else if(value < 1024*1024){
                double kb = value / 1024d;
                return kb.ToString(".000") +" kb";
            }
            return (value / (double)(1024 * 1024)).ToString(".000") + " mb";
        }

        /// <summary>
        /// Always in megabytes, for the CSV. For example, 1572864 gives "1.500", which becomes
        /// "1,500" where the culture writes '.' as the decimal point.
        /// </summary>
        string GetMbMemString(long value) {
            return (value / (double)(1024 * 1024)).ToString("0.000").Replace(".", ",");
        }

        /// <summary>
        /// value as a percentage of max with two decimals and a comma. For example, 25 of 200 gives
        /// "12,50".
        /// </summary>
        string GetPercentString(double value, double max) {
            return ((value / max) * 100).ToString("0.00").Replace(".", ",");
        }

        /// <summary>
        /// Builds a name such as "2024-03-05-14-07-09 Menu.log" from the local time and the scene
        /// with "scenes_" removed. The scene part is left out on Xbox 360, and the name goes inside
        /// GetDumpPath.
        /// </summary>
        string GetFilename(string scene) {
            DateTime now = DateTime.Now;

            string fileName =
                now.Year.ToString("00") + "-" +
                now.Month.ToString("00") + "-" +
                now.Day.ToString("00") + "-" +
                now.Hour.ToString("00") + "-" +
                now.Minute.ToString("00") + "-" +
                now.Second.ToString("00");

            if (!string.IsNullOrEmpty(scene) && Application.platform != RuntimePlatform.XBOX360) {
                fileName += " " + scene.Replace("scenes_", "");
            }
            fileName += ".log";

            return Path.Combine(GetDumpPath(), fileName);
        }


        /// <summary>
        /// Xbox 360 uses the data folder and PS3 the folder two levels above it. Other platforms
        /// use a fixed two-level subfolder under My Documents, created if it is missing.
        /// </summary>
        public static string GetDumpPath() {
			string dumpPath = "";
            if(Application.platform == RuntimePlatform.XBOX360) {
				dumpPath = Application.dataPath;
            } else if(Application.platform == RuntimePlatform.PS3) {
				dumpPath = Application.dataPath;
				dumpPath = Path.Combine(dumpPath, "..");
				dumpPath = Path.Combine(dumpPath, "..");
			} else {
				dumpPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
				dumpPath = Path.Combine(dumpPath, "BouT2");
				dumpPath = Path.Combine(dumpPath, "memdump");
				if (!Directory.Exists(dumpPath)) {
					Directory.CreateDirectory(dumpPath);
				}
			}

			return dumpPath;
		}

		internal string GetTotalMemString() {
			return GetMemString(TotalMem);
		}
	}

	/// <summary>
	/// One object's entry in a dump: its category, name, concrete type name, instance id and
	/// runtime size in bytes.
	/// </summary>
	class MemoryDataSet : IComparable {
		public MemoryDataType Type { get; set; }
		public string Name { get; set; }
		public string TypeName { get; set; }
		public int Id { get; set; }
		public int Size { get; set; }

		/// <summary>
		/// Compares the other item against this one, which reverses the natural order: larger Size
		/// sorts first, and equal sizes fall back to Name, also reversed. Objects that are not a
		/// MemoryDataSet are ordered by hash code.
		/// </summary>
		public int CompareTo(object obj) {
			MemoryDataSet item = obj as MemoryDataSet;
			if (item != null) {
				int result = item.Size.CompareTo(Size);
				if (result == 0) {
					result = item.Name.CompareTo(Name);
				}
				return result;
			} else {
				return obj.GetHashCode().CompareTo(GetHashCode());
			}
		}
	}
}
