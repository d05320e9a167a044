/*
 * Declares a raw data file type enum with values 0 to 4 and a plain holder class with public
 * fields, whose constructor sets its strings to empty and its numbers to zero.
 */
using System;

namespace VECTOR
{
    public enum RawFileType
    {
        TYPE_DATA_NONE = 0,
        TYPE_DATA_SWEEP = 1,
        TYPE_DATA_SWEEP_S11S21 = 2,
        TYPE_DATA_SWEEP_H21H10 = 3,
        TYPE_DATA_SWEEP_COMPLETE = 4
    }

    public class ComponenteYdiSeleccion
    {
        public int Index = 0;
        public string Codigo;
        public string Descripcion;
        public int Tipo;
        public double Rg_X0 = 0;
        public double Rg_Xn = 0;
        public int Decimales;
        public string Unidad;

        public ComponenteYdiSeleccion()
        {
            Codigo = "";
            Descripcion = "";
            Tipo = 0;
            Rg_X0 = 0;
            Rg_Xn = 0;
            Decimales = 0;
            Unidad = "";
        }
    }

}
