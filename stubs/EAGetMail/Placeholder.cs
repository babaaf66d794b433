namespace EAGetMail { }
