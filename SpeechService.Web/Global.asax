<%@ Application Codebehind="Global.asax.cs" Inherits="SpeechService.Web.WebApiApplication" Language="C#" %>
