<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" />
  <xsl:template match="/Page">
    <html>
      <head><title><xsl:value-of select="@title" /></title></head>
      <body>
        <h1><xsl:value-of select="@title" /></h1>
        <xsl:apply-templates />
      </body>
    </html>
  </xsl:template>
  <xsl:template match="Message">
    <p class="error"><xsl:value-of select="@Value" /></p>
  </xsl:template>
  <xsl:template match="Login">
    <form action="/login" method="post">
      <select name="Userlevels">
        <option value="Guest">User</option>
        <option value="Ist">Installer</option>
      </select>
      <input type="password" name="password" />
      <input type="submit" value="Login" />
    </form>
  </xsl:template>
  <xsl:template match="Value">
    <p><xsl:value-of select="@text" />: <span class="value"><xsl:value-of select="@value" /></span><xsl:text> </xsl:text><xsl:value-of select="@unit" /></p>
  </xsl:template>
  <xsl:template match="Value[@edit]">
    <p><xsl:value-of select="@text" />: <input name="{@address}" value="{@value}" /></p>
  </xsl:template>
  <xsl:template match="Device">
    <form action="plant.dml" method="get">
      <h2><xsl:value-of select="@key" /></h2>
      <input type="hidden" name="__deviceKey" value="{@key}" />
      <xsl:apply-templates />
      <input type="submit" name="__saveButton" value="Save" />
    </form>
  </xsl:template>
  <xsl:template match="Logout">
    <a href="/logout">Logout</a>
  </xsl:template>
  <xsl:template match="Setting" />
</xsl:stylesheet>
