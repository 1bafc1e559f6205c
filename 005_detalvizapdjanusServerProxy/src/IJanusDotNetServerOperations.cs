using System;
using System.Runtime.InteropServices;

namespace de.talviza.pd.janusServerProxy {
	/**
	 * Schnittstelle, die die Methoden enthaelt, die in der .NET-Umgebung
	 * aufgerufen werden koennen.
	 * Das SDK enthaelt noch Beispiel-Code eines .NET-Wrappers, siehe
	 * JanusDotNetServerOperations.
	 */
	[Guid("41DFEBB8-6AC0-4a8b-9BAB-6C9C017ECE96")]
	public interface IJanusDotNetServerOperations {

		/// <summary>
		/// Loads the wrapper assembly and replaces the shared PDMeta instance with dynamic classes
		/// enabled. It must run before either callOperation: without a loaded assembly
		/// callOperation1 returns 0 and callOperation2 throws. The callOperation methods exchange
		/// all values as strings, and doubles use '.' as the decimal separator in both directions.
		/// </summary>
		void init(string assemblyPath,	IPDMeta pPDMeta);

		/**
		 * Ermoeglicht den Aufruf einer Wrapper-Klassen-Methode. Ist fuer
		 * einfache Wrapper-Klassen geeignet. Die Klasse muss einen Konstruktor
		 * des Types PDObject besitzen, die Operation darf sonst keine
		 * Parameter besitzen.
		 *
		 * @param className Name des Wrapper-Anwender-Klasse, aufzurufen wird inkl. des Pakets erwartet, z.B. Project1.Person.Person
		 * @param operationName Name der Operation ohne Parameter, die innerhalb der Wrapper-Klasse aufzurufen ist
		 * @param pdObject das .NET-Repräsentat des aktuellen Objektes.
		 * 
		 * @return Liefert den Rückgabewert (exitcode) der Wrapper-Operation
		 * 
		 * @exception Exception
		 */
		int callOperation1(string className, string operationName, IPDObject pdObject);

		/**
		 * Aufruf einer .NET-Operation innerhalb einer Wrapper-Klasse. Stellt alle
		 * Parameter als .NET-strings zur Verfuegung. Aktuell werden nur IN-Parameter
		 * unterstuetzt, d.h. in Triggern innerhalb der Anwender-Klasse.
		 * Nur eine Operation mit Parametern ist innerhalb der
		 * Wrapper-Klasse erlaubt, alle anderen Operationen sollten keine
		 * Parameter besitzen. Die J-P-O-Operation erwartet alle Parameter als String.
		 * Parameter, die als .NET-Objekt-Parameter erwartet werden, koennen als
		 * [out] PDObject out in der Anwender-Klasse deklariert werden,
		 * primitive Datentypen (int, double, string, boolean) koennen nicht
		 * per out deklariert werden.
		 * Eine Objekt-valued Operation kann nur einen return-Wert liefern
		 * und nur wenn dieser als int, double, string oder Boolean per "ref" deklariert ist.
		 * Diese Methode kann fuer die primitiven Typen automatische
		 * Typ-Conversions vornehmen.
		 * 
		 * @param className Name des Wrapper-Anwender-Klasse, aufzurufen wird inkl. des Pakets erwartet, z.B. Project1.Person.Person
		 * @param operationName Name der Operation ohne Parameter, die innerhalb der Wrapper-Klasse aufzurufen ist
		 * @param pdObject das .NET-Repräsentat des aktuellen Objektes. 
		 * @param inParams die in-Parameter der Operation, aktuell können nur in-Parameter übergeben werden
		 * @param outParams die out-Parameter der Operation
		 * 
		 * @return Liefert den Rückgabewert (exitcode) der Wrapper-Operation
		 *
		 * @exception Exception
		 */
		int callOperation2(string className, string operationName, IPDObject pdObject, string[] inParams, out string[] outParams);
	}
}
