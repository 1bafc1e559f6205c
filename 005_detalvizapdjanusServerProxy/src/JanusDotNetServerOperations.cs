using System;
using System.Reflection;
using System.Globalization;

namespace de.talviza.pd.janusServerProxy {
	/**
	 * Das SDK (sdk.jar) enthaelt auch ein Beispiel eines .NET-Wrappers. Diese
	 * Klasse kapselt die Aufrufe der JPO-Operationen. Dies ist die .NET-Variante
	 * der Klasse JanusServerOperations.
	 */
	public class JanusDotNetServerOperations :IJanusDotNetServerOperations {
		/// <summary>
		/// Set by init and null until then.
		/// </summary>
		private Assembly assembly;
		NumberFormatInfo doubleFormatInfo;

		public JanusDotNetServerOperations() {
			// A fixed format keeps doubles independent of the server culture: "3.5" reads as 3.5
			// and is written back as "3.5". Because double.Parse allows thousands separators by
			// default, "1,234.5" reads as 1234.5.
			doubleFormatInfo =new NumberFormatInfo();
			doubleFormatInfo .NumberDecimalSeparator=".";
			doubleFormatInfo .NumberGroupSeparator=",";
		}

		/**
		 * Einrichten der .NET-Umgebung.
		 *
		 * @param assemblyPath dieser Pfad enthaelt die Assembly mit den Wrappern der Anwender-Klassen
		 *
		 * @param pdMetaIface PDMeta-Interface ueber das auch aus .NET-Operationen
		 * die Repository-Klassen zugreifbar sind.
		 *
		 * @throw Exception wenn z.B. die Wrapper-Klassen nicht gefunden werden
		 */
		public void init(string assemblyPath, IPDMeta pdMeta) {
			try {
				assembly=Assembly .LoadFrom(assemblyPath);

				// Replaces any earlier PDMeta instance. With dynamic classes on, iterators and
				// links return user wrapper types from this assembly.
				PDMeta .createInstance(pdMeta, assembly, true);
			}
			catch(Exception ex) {
				throw ex;
			}
		}

		/**
		 * Aufruf einer Operation einer Wrapper-Klasse, außer den
		 * default-Konstruktoren darf nur ein Konstruktor 
		 * (PDObject pObject) existieren, die Operation muss einer ohne Parameter sein.
		 * Typischer Ablauf: erzeuge ein Objekt der Wrapper-Klasse, setzen des Parameters pObject
		 * per Reflection, rufe die Operation auf, entferne das Wrapper-Objekt
		 *
		 * @param className Name der Wrapper-Klasse
		 * @param operationName Name der Operation in der Wrapper-Klasse
		 * @param pdObject Parameter des Konstruktors des Wrapper-Objekts
		 * 
		 * @return Returnwert einer Wrapper-Methode oder 0
		 */
		public int callOperation1(string className, string operationName, IPDObject pdObject) {
			int retValue=0;

			// Without init there is nothing to call, so 0 is returned rather than an error.
			if(assembly==null)
				return retValue;
			
			Type type=assembly.GetType(className);
			// Only PDObject subclasses are accepted, because the COM object is injected through
			// their IPDObject property.
			if( type==null || !type.IsSubclassOf( typeof(PDObject))) {
				throw (new System.Exception());
			}

			PropertyInfo pInfo=type.GetProperty("IPDObject", typeof(IPDObject));
			if(pInfo==null) {
				throw (new System.Exception());
			}


			// Looking up by name alone throws AmbiguousMatchException if the class overloads the
			// operation.
			MethodInfo methodInfo=type.GetMethod(operationName);
			if(methodInfo==null) {
				throw (new System.Exception());
			}

			ParameterInfo[] parameterInfos=methodInfo.GetParameters();
			
			// Only parameterless operations can be called here; callOperation2 handles ones with
			// parameters.
			if(parameterInfos.Length!=0) {
				throw (new System.Exception());
			}
			

			try {
				// CreateInstance needs a public parameterless constructor; the COM object is set
				// through the property afterwards.
				object obj=assembly .CreateInstance(className);
				pInfo.SetValue(obj, pdObject, null);
				object objRet=methodInfo .Invoke(obj, null);
				((IDisposable)obj) .Dispose();
				// Non-int return values, including void, map to 0.
				if(objRet is int)
					retValue=(int)objRet;
				else 
					retValue=0;

			}
			catch(Exception ex) {
				throw ex;
			}

			return retValue;
		}

		/**
		 * Aufruf einer Operation einer Wrapper-Klasse, außer den
		 * default-Konstruktoren darf nur ein Konstruktor 
		 * (PDObject pObject) existieren, die Operation darf keine ref/out-Parameter haben.
		 * Die Operation erhaelt die Parameter als .NET-String, werden Objekte mit out/ref deklariert
		 * so sind diese in .NET als PDObject zu deklarieren, werden andere primitive Typen gewünscht, 
		 * z.B. out int, out boolean sollten diese in den .NET-Wrapper hinzugefuegt werden und dieser
		 * Aufruf entsprechend angepasst. Die C#-Typen string, int, double und bool werden unterstützt.
		 * Die enumeration Typen sind einfach als Array anzulegen und über diese Schnittstelle aufrufbar.
		 * Aktuell können nur IN-Parameter angegeben werden, in der Reihenfolge wie in der Operation
		 * definiert. Die OUT-Parameter werden per Namenskonvention gefunden 
		 * ( ref, out).
		 *
		 * @param className Name der Wrapper-Klasse
		 * @param operationName Name der Operation in der Wrapper-Klasse
		 * @param pdObject Parameter des Konstruktors des Wrapper-Objekts
		 * @param inParams Die IN-Parameter der Operation, siehe auch setIn(Object)
		 * @param outParams Die OUT-Parameter der Operation, siehe auch getOut()
		 * 
		 * @return Returnwert einer Wrapper-Methode oder 0
		*/
		public int callOperation2(string className, string operationName, IPDObject pdObject, string[] inParams, out string[] outParams) {
			if(assembly == null)
				throw (new System.Exception());
		
			Type type = assembly.GetType(className);
			if(type == null || ! type.IsSubclassOf(typeof(PDObject))) {
				throw (new System.Exception());
			}

			PropertyInfo pInfo = type.GetProperty("IPDObject", typeof(IPDObject));
			if (pInfo==null) {
				throw (new System.Exception());
			}


			MethodInfo methodInfo = type.GetMethod(operationName);
			if(methodInfo == null) {
				throw (new System.Exception());
			}

			ParameterInfo[] parameterInfos = methodInfo.GetParameters();
			// Slots follow the declared parameter order. Out slots stay null for Invoke to fill,
			// and in slots take inParams in order. Example: (string a, out double b, int c) with
			// inParams {"x", "7"} gives {"x", null, 7}.
			object[] methodParameters = new object[parameterInfos.Length];
			int cntIn = 0;
			int cntOut = 0;
			foreach (ParameterInfo pi in parameterInfos) {
				// A ref parameter is not IsOut, so it consumes an inParams entry. Its by-ref
				// ParameterType then matches none of the supported types.
				if (pi.IsOut) {
					methodParameters[cntIn+cntOut] = null;
					cntOut++;
				} else {
					// Fewer inParams than in parameters throws; surplus inParams are ignored.
					if(cntIn == inParams.Length) {
						throw (new System.Exception());
					}

					if (pi.ParameterType == typeof(string)) {
						methodParameters[cntIn+cntOut] = inParams[cntIn];
					}
					else if (pi.ParameterType == typeof(int)) {
						try {
							int val = int.Parse(inParams[cntIn]);
							methodParameters[cntIn+cntOut] = val;
						}
						catch (Exception e) {
							throw e;
						}
					}
					else if (pi.ParameterType == typeof(double)) {
						try {
							// Uses the fixed '.' format, so "2.5" gives 2.5 whatever the server
							// culture.
							double val = double.Parse(inParams[cntIn], doubleFormatInfo);
							methodParameters[cntIn+cntOut] = val;
						}
						catch (Exception e) {
							throw e;
						}
					}
					else if (pi.ParameterType == typeof(bool)) {
						try {
							// Accepts "True" or "False" in any case, with surrounding whitespace;
							// "1" throws.
							bool val = bool.Parse(inParams[cntIn]);
							methodParameters[cntIn+cntOut] = val;
						}
						catch (Exception e) {
							throw e;
						}
					}
					else {
						// Only string, int, double and bool in parameters are supported.
						throw (new System.Exception());
					}

					cntIn++;
				}
			}

			try {
				object obj = assembly.CreateInstance(className);
				pInfo.SetValue(obj, pdObject, null);
				object objRet = methodInfo.Invoke(obj, methodParameters);

				// Holds only the out values, in declaration order.
				outParams = new string[cntOut];
				cntOut = 0;
				foreach (ParameterInfo pi in parameterInfos) {
					if (pi.IsOut) {
						// Doubles use the fixed '.' format. Everything else goes through
						// Convert.ToString, so a null out value becomes "" and a bool becomes
						// "True" or "False".
						if (methodParameters[pi.Position] is double) {
							outParams[cntOut++] = ((double)methodParameters[pi.Position]).ToString(doubleFormatInfo);
						}
						else {
							outParams[cntOut++] = Convert.ToString(methodParameters[pi.Position]);
						}
					}
				}

				((IDisposable)obj) .Dispose();

				if(objRet is int)
					return (int)objRet;
				else 
					return 0;
			}
			catch(Exception ex) {
				throw ex;
			}
		}
	}
}
