namespace Fenvitro.Briverel.Models
{
	// struct PolarComplex
	public struct PolarComplex
	{
		// return the amplitude in linear scale of the polar complex representation
		public double amplitude { get; set; }
		// return the phase (argument) of the polar complex representation
		public double phase { get; set; }

	}
}
