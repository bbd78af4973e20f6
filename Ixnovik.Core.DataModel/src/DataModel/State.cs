/*
 * Supplies the fixed list of Brazil's 26 states and Federal District as code and name pairs, with
 * no database mapping of its own.
 */
using System.Collections.Generic;

namespace Ixnovik.Core.DataModel
{
	public class State
	{
		public string Code { get; set; }
		public string Name { get; set; }

		/// <summary>
		/// Builds a new list of 27 entries on each call, ordered by name, so callers may change it
		/// freely.
		/// </summary>
		public static List<State> GetAll()
		{
			return new List<State>
			{
				new State("AC", "Acre"),
				new State("AL", "Alagoas"),
				new State("AP", "Amapá"),
				new State("AM", "Amazonas"),
				new State("BA", "Bahia"),
				new State("CE", "Ceará"),
				new State("DF", "Distrito Federal"),
				new State("ES", "Espírito Santo"),
				new State("GO", "Goiás"),
				new State("MA", "Maranhão"),
				new State("MT", "Mato Grosso"),
				new State("MS", "Mato Grosso do Sul"),
				new State("MG", "Minas Gerais"),
				new State("PA", "Pará"),
				new State("PB", "Paraíba"),
				new State("PR", "Paraná"),
				new State("PE", "Pernambuco"),
				new State("PI", "Piauí"),
				new State("RJ", "Rio de Janeiro"),
				new State("RN", "Rio Grande do Norte"),
				new State("RS", "Rio Grande do Sul"),
				new State("RO", "Rondônia"),
				new State("RR", "Roraima"),
				new State("SC", "Santa Catarina"),
				new State("SP", "Sâo Paulo"),
				new State("SE", "Sergipe"),
				new State("TO", "Tocantins")
			};
		}

		/// <summary>
		/// Declaring the two-argument constructor removes the implicit one, so this keeps new
		/// State() and object initializers compiling.
		/// </summary>
		public State()
		{ }

		public State(string code, string name)
		{
			Code = code;
			Name = name;
		}
	}
}
