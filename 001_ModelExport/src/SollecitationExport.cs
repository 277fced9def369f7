/*
 * Holds the three forces and three moments at a node, plus a wall's moment, shear and angle.
 */
namespace ModelExport
{
    public class SollecitationExport
    {
        public double Fx { get; set; }
        public double Fy { get; set; }
        public double Fz { get; set; }
        public double Mx { get; set; }
        public double My { get; set; }
        public double Mz { get; set; }
        public double M { get; internal set; }
        public double V { get; internal set; }
        public double A { get; internal set; }

        /// <summary>
        /// Adds all nine values, M, V and A included, so a node shared by several elements holds
        /// their sum.
        /// </summary>
        public void AddSollecitation(SollecitationExport other)
        {
            Fx += other.Fx;
            Fy += other.Fy;
            Fz += other.Fz;
            Mx += other.Mx;
            My += other.My;
            Mz += other.Mz;

            M += other.M;
            V += other.V;
            A += other.A;
        }
    }
}
