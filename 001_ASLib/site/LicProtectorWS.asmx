<%@ WebService Language="C#" Class="SelvaLix.service.LicProtectorWS" %>
