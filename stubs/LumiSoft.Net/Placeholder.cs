namespace LumiSoft.Net { }
