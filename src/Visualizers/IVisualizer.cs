using System.Windows.Forms;

namespace RalleTra.Visualizers;
/// <summary>
/// Visualizers that show acquired data are implemented according to this interface.
/// </summary>
public interface IVisualizer {
   string GetMenuName();
   void Start(Form parent);
   /// <summary>
   /// Receives one acquisition's output and input channels, left and right.
   /// </summary>
   bool ShowData(AcqSettings settings, 
      double[] dataOutL, double[] dataOutR, double []dataInL, double [] dataInR);
}
