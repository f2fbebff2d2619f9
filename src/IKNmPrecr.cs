/*
 * Declares the COM-visible contract that KNmPrecr implements, under a fixed interface Guid that
 * registered COM clients bind to. Its object parameters take COM values that KNmPrecr converts to
 * object[] before forwarding each call to the service.
 */
namespace KNmPrecrBD
{
    using System;
    using System.Runtime.InteropServices;

    [ComVisible(true), Guid("43B513CE-10E1-4471-9DBB-DA7F557898C6")]
    public interface IKNmPrecr
    {
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
