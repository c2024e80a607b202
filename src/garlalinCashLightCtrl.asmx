<%@ WebService Language="C#" CodeBehind="garlalinCashLightCtrl.asmx.cs" Class="zalbeVo.garlalinCashLightCtrl" %>
