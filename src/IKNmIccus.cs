/*
 * Declares the COM-visible contract implemented by KNmIccus. There, Set_Appserver must run before
 * any other member because it creates the service channel every call goes to, and ProgramLogin's
 * input is kept for later reconnects.
 */
using System;
using System.Runtime.InteropServices;


namespace KNmIccusBD
{
    [ComVisible(true)]
    [Guid("BEBC665A-FF7F-4E3B-8CC0-AF9B1744DCE3")]

    public interface IKNmIccus
    {
        void Set_Appserver(string valueA, string valueB);

        #region APIS TUS

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        int GenerarRMT(Object pDataIN);

        void AsignaEmpresa(Object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

        #endregion
    }

}
